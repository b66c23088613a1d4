/*
 * Hands a license form's data from a POST to a later GET through the distributed cache.
 * PostLicenseForm stores the model as JSON for one hour under a key made from ActionName and
 * ActivationKey. GetLicenseForm, given the same two values, reads the entry once, removes it and
 * renders the LicenseForm view as UTF-8 HTML.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using Models;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Caching.Distributed;
using Microsoft.Net.Http.Headers;
using Newtonsoft.Json;

namespace Aras.Client
{
    public class LicenseController : Controller
    {
        private readonly IDistributedCache _distributedCache;

        public LicenseController(IDistributedCache distributedCache)
        {
            _distributedCache = distributedCache;
        }

        [HttpPost]
        public void PostLicenseForm([FromBody][Bind("ActionName", "ActivationKey", "PostData")] LicenseFormModelPost model)
        {
            if (model == null)
            {
                throw new ArgumentNullException(nameof(model));
            }

            if (!ModelState.IsValid)
            {
                throw new ValidationException(string.Join(", ", this.ModelState.Values.SelectMany(error => error.Errors.Select(message => message.ErrorMessage))));
            }
            // Posting again with the same action and activation key replaces the stored model and
            // restarts its hour.
            var cacheKey = GetCacheKey(model.ActionName, model.ActivationKey);
            _distributedCache.SetString(cacheKey, JsonConvert.SerializeObject(model), new DistributedCacheEntryOptions()
            {
                AbsoluteExpirationRelativeToNow = TimeSpan.FromHours(1)
            });
        }

        [HttpGet]
        [ResponseCache(NoStore = true)]
        public ActionResult GetLicenseForm(LicenseFormModelGet model)
        {
            if (model == null)
            {
                throw new ArgumentNullException(nameof(model));
            }

            var cacheKey = GetCacheKey(model.ActionName, model.ActivationKey);
            var data = _distributedCache.GetString(cacheKey);

            // The lookup runs before model validation, so a missing entry gives NotFound even when
            // the input is invalid.
            if (string.IsNullOrEmpty(data))
            {
                return NotFound();
            }

            if (!ModelState.IsValid)
            {
                throw new ValidationException(string.Join(", ", this.ModelState.Values.SelectMany(error => error.Errors.Select(message => message.ErrorMessage))));
            }

            // Removing the entry before rendering means each post can be viewed only once.
            _distributedCache.Remove(cacheKey);

            // The explicit media type sends the page as text/html; charset=utf-8.
            var typeMime = new MediaTypeHeaderValue("text/html");
            typeMime.Encoding = System.Text.Encoding.UTF8;
            this.Response.ContentType = typeMime.ToString();
            
            var dataModel = JsonConvert.DeserializeObject<LicenseFormModelPost>(data);
            return View("LicenseForm", dataModel);
        }

        private static string GetCacheKey(string actionName, string activationKey)
        {
            // For action Activate and key K1, the key is license:Activate;K1.
            var result = "license:" + actionName + ";" + activationKey;
            return result;
        }
    }
}
