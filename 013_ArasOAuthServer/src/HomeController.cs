/*
 * Renders the error page: the model is built from errorId by the error view model builder, and the
 * shared layout model goes into ViewData so the layout can show the version and branding.
 */
using Aras.OAuth.Server.ViewModel;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Threading.Tasks;

namespace Aras.OAuth.Server
{
    [AllowAnonymous]
    public class HomeController : Controller
    {
        private readonly LayoutViewModel _layoutViewModel;
        private readonly IErrorViewModelBuilder _errorViewModelBuilder;

        /// <summary>
        /// Services are looked up with GetService, which gives null for unregistered ones. The
        /// AppConfiguration result is dereferenced at once, so it must be registered.
        /// </summary>
        public HomeController(IServiceProvider serviceProvider)
        {
            var oauthServerAssembly = Assembly.GetExecutingAssembly();

            _errorViewModelBuilder = serviceProvider.GetService<IErrorViewModelBuilder>();

            var customizationConfiguration = serviceProvider.GetService<AppConfiguration>();
            _layoutViewModel = new LayoutViewModel
            {
                VersionInfo = new VersionInfo(oauthServerAssembly.GetName().Version),
                ProductName = customizationConfiguration.ProductName,
                LogoUrl = customizationConfiguration.LogoUrl,
                BackgroundImageUrl = customizationConfiguration.BackgroundImageUrl
            };
        }

        /// <summary>
        /// No HTTP verb attribute restricts this action. The builder alone decides what an unknown
        /// or null errorId shows.
        /// </summary>
        public async Task<IActionResult> Error(string errorId)
        {
            var viewModel = await _errorViewModelBuilder.BuildAsync(errorId);

            InitializeLayoutViewModel();

            return View(viewModel);
        }

        private void InitializeLayoutViewModel()
        {
            ViewData["LayoutViewModel"] = _layoutViewModel;
        }
    }
}
