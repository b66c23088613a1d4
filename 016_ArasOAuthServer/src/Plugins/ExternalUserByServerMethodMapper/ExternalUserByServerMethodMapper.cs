using System;
using System.Security;
using System.Threading.Tasks;
using Aras.IOM;
using Aras.OAuth.Model.Exceptions;
using Aras.OAuth.Server.Infrastructure;
using Microsoft.Extensions.Options;

namespace Aras.OAuth.Server.Plugins.ExternalUserByServerMethodMapper
{
    /// <summary>
    /// Registered as transient, so a fresh instance with its own dependencies is built for each
    /// resolution.
    /// </summary>
    class ExternalUserByServerMethodMapper : IExternalUserMapper
    {
        /// <summary>
        /// The monitor is read through CurrentValue on each call, so changed patterns apply to the
        /// next sign-in.
        /// </summary>
        private readonly IOptionsMonitor<PluginOptions> _pluginOptions;
        private readonly IServerConnectionProvider _serverConnectionProvider;

        public ExternalUserByServerMethodMapper(IOptionsMonitor<PluginOptions> pluginOptions, IServerConnectionProvider serverConnectionProvider)
        {
            _pluginOptions = pluginOptions;
            _serverConnectionProvider = serverConnectionProvider;
        }

        /// <summary>
        /// This plugin uses the json representation of the external claims principal, sends that to
        /// an Innovator server method which filters and translates to a user login name.
        /// 
        /// To configure this plugin, please add the following lines to the &lt;plugins&gt; element in the ~/OAuthServer.Settings.config file.
        /// 
        /// &lt;plugin type="Aras.OAuth.Server.Plugins.ExternalUserByServerMethodMapper.ExternalUserByServerMethodMapper, Aras.OAuth.Server.Plugins.ExternalUserByServerMethodMapper" enabled="true" filterParameter="Database=InnovatorSolutions" /&gt;
        /// &lt;group name="ExternalUserByServerMethodMapper"&gt;
        ///     &lt;!-- Wild card or (*) means to allow all domains.
        ///          A (~) can be used in front of a name or set of domain names to negate.
        ///          A (,) is used to separate multiple domains.
        ///          Names can include wildcard * or ? support.
        ///          A setting of ~(*),OTHERDOM will only allow domain names of OTHERDOM
        ///          A setting of MYDOM,~(*.MYDOM) will allow OTHERDOM, YOURDOM, and MYDOM but not SUB.MYDOM
        ///          A setting of MYDOM,~(SUB*.MYDOM) will allow MYDOM but not SUB1.MYDOM, SUB2.MYDOM, SUB3.MYDOM
        ///          A setting of MYDOM,SUB1.MYDOM,~(SUB*.MYDOM) will allow MYDOM, SUB1, YOURDOM, OTHERDOM. Because the SUB1.MYDOM setting is checked first.
        ///          
        ///          Domain name is not case sensitive
        ///     --&gt;
        ///     &lt;add name="AllowedDomainNames" value="*" /&gt;
        ///     &lt;!-- Can use the same format as AllowedDomainNames.
        ///          Could restrict based upon domain names as well.
        ///          Value is compared against the distinguished user name, which is the user name property.
        ///          User name is not case sensitive
        ///          
        ///          There are multiple claims with the user name, so beware that it varies by domain
        ///     --&gt;
        ///     &lt;add name="AllowedDomainUsers" value="*" /&gt;
        ///     &lt;!-- Equivalent of the AllowedDomainUsers, except for not allowing listed users. --&gt;
        ///     &lt;add name="DeniedDomainUsers" value="~(*)" /&gt;
        /// &lt;/group&gt;
        /// 
        /// Example of XML conents for the ExternalUserByServerMethodMapper claims principal transformation plugin.
        /// &lt;xml&gt;
        ///     &lt;plugin type="Aras.OAuth.Server.Plugins.ExternalUserByServerMethodMapper.ExternalUserByServerMethodMapper, Aras.OAuth.Server.Plugins.ExternalUserByServerMethodMapper" enabled="true" filterParameter="Database=InnovatorSolutions" /&gt;
        ///     &lt;group name="ExternalUserByServerMethodMapper"&gt;
        ///         &lt;add name="AllowedDomainNames" value="*" /&gt;
        ///         &lt;add name="AllowedDomainUsers" value="*" /&gt;
        ///         &lt;add name="DeniedDomainUsers" value="~(*)" /&gt;
        ///     &lt;/group&gt;
        /// &lt;/xml&gt;
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public async Task<bool> TryMapExternalUserAsync(ExternalUserMappingContext context)
        {
            // Cleared first so a thrown error never leaves a result from an earlier mapper or
            // attempt on the shared context.
            context.ExternalUserMappingResult = null;

            string claimsPrincipalJson = context.ExternalUser.ToJson();
            // A new connection is requested per call for the database named on the context, so
            // each mapping runs against that database.
            Innovator innovator = new(await _serverConnectionProvider.GetServerConnectionAsync(context.Database));
            // Every value is XML-escaped because it is spliced into the method body as element
            // text; an unescaped '<' or '&' in a claim would break the request.
            string methodBody = $@"
<user_claims_principal>{SecurityElement.Escape(claimsPrincipalJson)}</user_claims_principal>
<allowed_domain_names>{SecurityElement.Escape(_pluginOptions.CurrentValue.AllowedDomainNames)}</allowed_domain_names>
<allowed_domain_users>{SecurityElement.Escape(_pluginOptions.CurrentValue.AllowedDomainUsers)}</allowed_domain_users>
<denied_domain_users>{SecurityElement.Escape(_pluginOptions.CurrentValue.DeniedDomainUsers)}</denied_domain_users>";

            // The server method owns all filtering; this class only forwards the claims and the
            // three configured patterns.
            Item result = innovator.applyMethod("af_ValidateAndMapExternalUser", methodBody);

            if (result.isError())
            {
                // Any server-side error, including a rejection by the filters, surfaces as an
                // OAuthServerException instead of a false return.
                throw new OAuthServerException(result.getErrorString());
            }

            // The login name is taken as reported, with no check here for an empty or missing
            // value.
            string userName = result.getProperty("login_name");

            context.ExternalUserMappingResult = new ExternalUserMappingResult
            {
                UserName = userName,
                Database = context.Database
            };

            // Reaching this line always reports success; failure is expressed only by the
            // exception above.
            return true;
        }
    }

}
