/*
 * Passes form, field and PDF data from the client through a distributed cache to server-rendered
 * views. PostForm stores the posted form payload for one hour under a key built from its JSInfo
 * plus a random id, and returns that id in a cookie named after a SHA-256 of the key. GetForm,
 * called with the same JSInfo values, finds the cookie, reads the entry once, deletes both entry
 * and cookie and renders the FormInstance view. PostField renders one field partial straight from
 * its body. PostPdfFromBase64 and GetPdfFromBase64 pair the same way, so a stored Base64 PDF is
 * downloaded once and then removed.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Collections.Generic;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Net.Http.Headers;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Caching.Distributed;
using Newtonsoft.Json;
using Models;
using Models.AML.ItemTypes;
using Models.AML.ItemTypes.Custom;
using Models.Helpers;
using Aras.Cryptography;
using System.ComponentModel.DataAnnotations;
using System.IO;

namespace Aras.Client
{
    public class FormController : Controller
    {
        /// <summary>
        /// The prefixes keep form entries and PDF entries apart in the shared cache.
        /// </summary>
        private const string FormCacheKeyPrefix = "form:";
        private const string PdfCacheKeyPrefix = "pdf:";

        private readonly IDistributedCache _distributedCache;

        public FormController(IDistributedCache distributedCache)
        {
            _distributedCache = distributedCache;
        }

        [HttpGet]
        public IActionResult GetForm(JSInfo arguments)
        {
            if (arguments == null || !ModelState.IsValid)
            {
                throw new ArgumentNullException(nameof(arguments));
            }

            if (string.IsNullOrEmpty(arguments.FormId))
            {
                return NotFound("Form ID is not specified. Please check input data.");
            }

            // The key has to match the one PostForm built from the stored JSInfo, so any field
            // that differs (mode, language, a modified date) gives a different cookie name and
            // ends in NotFound.
            var argumentsKey = GetCacheKey(arguments);
            var keyHash = ComputeSha256(argumentsKey);
            var cacheKeyCookieId = "form_" + keyHash;

            // A missing cookie means PostForm was not called for these arguments from this
            // browser, or its one-hour cookie has expired.
            var cacheKeyId = this.Request.Cookies[cacheKeyCookieId];
            if (string.IsNullOrEmpty(cacheKeyId))
            {
                return NotFound();
            }
            var keyName = FormCacheKeyPrefix + argumentsKey + "+" + cacheKeyId;

            var jsonValue = _distributedCache.GetString(keyName);
            if (string.IsNullOrEmpty(jsonValue))
            {
                return NotFound();
            }
            // The entry and the cookie are removed before rendering, so each posted form can be
            // fetched only once, and a second GET returns NotFound until the client posts again.
            _distributedCache.Remove(keyName);
            this.Response.Cookies.Delete(cacheKeyCookieId);
            var postIncomes = JsonConvert.DeserializeObject<FormPostModel>(jsonValue);

            // Each property deserializes one AML or JSON string from the stored post. A missing
            // ItemTypeInfo becomes an ItemType flagged IsNull instead of null, and languages and
            // list items come from the Relationships of the wrapping item.
            var viewModel = new FormRenderModel()
            {
                FormInfo = SerializeUtils.GetItemFromAml<Form>(postIncomes.FormInfo),
                AllLanguages = SerializeUtils.GetItemFromAml<Item>(postIncomes.AllLanguages).Relationships.Items.Select(item => (Language)item).ToList(),
                ItemTypeInfo = (string.IsNullOrEmpty(postIncomes.ItemTypeInfo)) ? new ItemType() { IsNull = true } : SerializeUtils.GetItemFromAml<ItemType>(postIncomes.ItemTypeInfo),
                ListInfo = SerializeUtils.GetItemFromAml<Item>(postIncomes.ListInfo).Relationships.Items.ToList(),
                FilterListInfo = SerializeUtils.GetItemFromAml<Item>(postIncomes.FilterListInfo).Relationships.Items.ToList(),
                ForeignInfo = JsonDictionary<Property>.ParseDictionary(postIncomes.ForeignInfo),
                ResourceInfo = JsonDictionary<string>.ParseDictionary(postIncomes.ResourceInfo),
                JSInfo = SerializeUtils.GetItemFromAml<JSInfo>(postIncomes.JSInfo)
            };

            // Edit and view modes are never cached. Every other mode lets the browser keep the
            // page privately for 31536000 seconds (365 days).
            switch (arguments.Mode)
            {
                case "edit_form":
                case "view_form":
                    this.Response.GetTypedHeaders().Set("Cache-Control", "no-store, max-age=0");
                    break;
                default:
                    this.Response.GetTypedHeaders().Set("Cache-Control", $"private, max-age={TimeSpan.FromDays(365).TotalSeconds}");
                    break;
            }

            return View("FormInstance", viewModel);
        }

        [HttpPost]
        public IActionResult PostForm([FromBody][Bind("JSInfo", "FormInfo", "AllLanguages", "ItemTypeInfo", "ListInfo", "FilterListInfo", "ForeignInfo", "ResourceInfo")] FormPostModel arguments)
        {
            if (arguments == null)
            {
                throw new ArgumentNullException(nameof(arguments));
            }

            if (!ModelState.IsValid)
            {
                // Builds one ArgumentException for each model-state error, naming the failing
                // field, and throws them all together.
                var errors =
                    from ms in ModelState
                    where ms.Value.Errors.Any()
                    from me in ms.Value.Errors
                    select new ArgumentException(string.Join("; ", me.ErrorMessage), ms.Key, me.Exception);
                throw new AggregateException(errors);
            }

            var jsInfo = SerializeUtils.GetItemFromAml<JSInfo>(arguments.JSInfo);
            // The key comes from the JSInfo inside the body, so a later GetForm must send the same
            // JSInfo values to find this entry.
            var argumentsKey = GetCacheKey(jsInfo);
            var keyHash = ComputeSha256(argumentsKey);
            // The random id lets several posts for the same form sit in the cache side by side,
            // while the cookie holds only the latest id for that key hash.
            var cacheKeyId = Guid.NewGuid().ToString("N", CultureInfo.InvariantCulture);
            var keyName = $"{FormCacheKeyPrefix}{argumentsKey}+{cacheKeyId}";
            // The cache entry and the cookie share the one-hour lifetime, so neither outlives the
            // other.
            var cacheKeyDuration = TimeSpan.FromHours(1);

            _distributedCache.SetString(keyName, JsonConvert.SerializeObject(arguments), new DistributedCacheEntryOptions()
            {
                AbsoluteExpirationRelativeToNow = cacheKeyDuration
            });

            // The cookie name uses the hash instead of the raw key, since the raw key always
            // contains semicolons, which are not valid in a cookie name.
            this.Response.Cookies.Append("form_" + keyHash, cacheKeyId, new CookieOptions()
            {
                MaxAge = cacheKeyDuration
            });

            return Json("ok");
        }

        [HttpPost]
        public ActionResult PostField([FromBody][Bind("FieldInfo", "PropInfo")] FieldPostModel arguments)
        {
            if (arguments == null || !ModelState.IsValid)
            {
                throw new ArgumentNullException(nameof(arguments));
            }

            var jsInfo = SerializeUtils.GetItemFromAml<JSInfo>(arguments.JSInfo);
            var field = SerializeUtils.GetItemFromAml<Field>(arguments.FieldInfo);
            // Absent property or item type info becomes an object flagged IsNull, so the view gets
            // a placeholder instead of null.
            var parentProp = (string.IsNullOrEmpty(arguments.PropInfo)) ? new Property() { IsNull = true } : SerializeUtils.GetItemFromAml<Property>(arguments.PropInfo);
            var itemType = (string.IsNullOrEmpty(arguments.ItemTypeInfo)) ? new ItemType() { IsNull = true } : SerializeUtils.GetItemFromAml<ItemType>(arguments.ItemTypeInfo);

            var commonInfo = new FieldToDrawCommonInfo()
            {
                AllLanguages = SerializeUtils.GetItemFromAml<Item>(arguments.AllLanguages).Relationships.Items.Select(item => (Language)item).ToList(),
                ForeignInfo = JsonDictionary<Property>.ParseDictionary(arguments.ForeignInfo),
                JSInfo = jsInfo,
                FilterListInfo = SerializeUtils.GetItemFromAml<Item>(arguments.FilterListInfo).Relationships.Items.ToList(),
                ListInfo = SerializeUtils.GetItemFromAml<Item>(arguments.ListInfo).Relationships.Items.ToList(),
                ResourceInfo = JsonDictionary<string>.ParseDictionary(arguments.ResourceInfo)
            };

            // Renders a single field from the request alone; nothing is read from or written to
            // the cache.
            var args = new FieldToDraw(field.FieldType, 0, 0, field, itemType, parentProp, jsInfo.Mode, commonInfo);
            var result = View("Partial/FieldMain", args);

            return result;
        }

        /// <summary>
        /// Joins seven JSInfo fields with semicolons using invariant culture, so values such as
        /// dates format the same on every server, and null fields become empty. For FormId F1, Mode
        /// view_form, ItemTypeId T1, LanguageCode en, DatabaseHash H and both dates empty, the key
        /// is F1;view_form;T1;en;H;;.
        /// </summary>
        private static string GetCacheKey(JSInfo arguments)
        {
            if (arguments == null)
            {
                throw new ArgumentNullException(nameof(arguments));
            }

            var key = string.Format(
                CultureInfo.InvariantCulture,
                "{0};{1};{2};{3};{4};{5};{6}",
                arguments.FormId,
                arguments.Mode,
                arguments.ItemTypeId,
                arguments.LanguageCode,
                arguments.DatabaseHash,
                arguments.FormLastModifiedDate,
                arguments.ItemTypeLastModifiedDate);
            return key;
        }

        /// <summary>
        /// Hashes the UTF-8 bytes of the key with SHA-256 and returns the hash algorithm's string
        /// form of the digest.
        /// </summary>
        private static string ComputeSha256(string data)
        {
            var hashAlgorithmProvider = new HashAlgorithmProvider();
            IHashAlgorithm hashAlgorithm = hashAlgorithmProvider.CreateSha256HashAlgorithm();
            return hashAlgorithm.ComputeHashString(Encoding.UTF8.GetBytes(data));
        }

        [HttpPost]
        public void PostPdfFromBase64([FromBody][Bind("Base64String", "CacheKey")] PdfFromBase64ModelPost pdfFromBase64Model)
        {
            if (pdfFromBase64Model == null)
            {
                throw new ArgumentNullException(nameof(pdfFromBase64Model));
            }

            if (!ModelState.IsValid)
            {
                throw new ValidationException(string.Join(", ", this.ModelState.Values.SelectMany(error => error.Errors.Select(message => message.ErrorMessage))));
            }

            // Stores the Base64 text under pdf: plus the client-chosen key, overwriting any
            // earlier entry with that key. No expiration options are passed.
            _distributedCache.SetString(PdfCacheKeyPrefix + pdfFromBase64Model.CacheKey, pdfFromBase64Model.Base64String);
        }

        [HttpGet]
        [ResponseCache(NoStore = true)]
        public ActionResult GetPdfFromBase64(PdfFromBase64ModelGet pdfFromBase64Model)
        {
            if (pdfFromBase64Model == null)
            {
                throw new ArgumentNullException(nameof(pdfFromBase64Model));
            }

            if (!ModelState.IsValid)
            {
                throw new ValidationException(string.Join(", ", this.ModelState.Values.SelectMany(error => error.Errors.Select(message => message.ErrorMessage))));
            }

            var pdfCacheKey = PdfCacheKeyPrefix + pdfFromBase64Model.CacheKey;
            var base64 = _distributedCache.GetString(pdfCacheKey);
            if (!string.IsNullOrEmpty(base64))
            {
                // The entry is removed before decoding, so the PDF can be downloaded only once,
                // and if decoding throws, the data is already gone.
                _distributedCache.Remove(pdfCacheKey);
                // Strips a data URL prefix, matched in any letter case, so only the Base64 payload
                // remains.
                base64 = base64.Replace("data:application/pdf;base64,", string.Empty, StringComparison.OrdinalIgnoreCase);

                // replace ' ' spaces with '+' pluses because they corrupt Base64 data
                base64 = base64.Replace(' ', '+');

                // Convert.FromBase64String throws FormatException if any invalid characters
                // remain.
                var byteArray = Convert.FromBase64String(base64);
                // OutputFileName becomes the download file name in the Content-Disposition header.
                return File(byteArray, "application/pdf", pdfFromBase64Model.OutputFileName);
            }

            return NotFound();
        }
    }
}
