using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Resources;

namespace Aras.Server.ItemAnalysis
{
    [GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [DebuggerNonUserCode]
    internal class ArasItemAnalysisResources
    {
        private static ResourceManager resourceMan;

        private static CultureInfo resourceCulture;

        internal ArasItemAnalysisResources()
        {
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new ResourceManager("Aras.Server.ItemAnalysis.ArasItemAnalysisResources", typeof(ArasItemAnalysisResources).Assembly);
                }

                return resourceMan;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        internal static string CallOfFunctionIsNotAllowedViolationFormatMessage
        {
            get { return ResourceManager.GetString("CallOfFunctionIsNotAllowedViolationFormatMessage", resourceCulture); }
        }

        internal static string ColumnNotReferToItemPropertyViolationFormatMessage
        {
            get { return ResourceManager.GetString("ColumnNotReferToItemPropertyViolationFormatMessage", resourceCulture); }
        }

        internal static string NotSupportedAction
        {
            get { return ResourceManager.GetString("NotSupportedAction", resourceCulture); }
        }

        internal static string SqlTokenIsForbiddenInWhereAttributeViolationFormatMessage
        {
            get { return ResourceManager.GetString("SqlTokenIsForbiddenInWhereAttributeViolationFormatMessage", resourceCulture); }
        }

        internal static string TableNameNotReferToItemTypeNameViolationFormatMessage
        {
            get { return ResourceManager.GetString("TableNameNotReferToItemTypeNameViolationFormatMessage", resourceCulture); }
        }
    }
}
