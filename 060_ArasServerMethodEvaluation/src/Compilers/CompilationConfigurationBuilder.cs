/*
 * Builds the compilation options for one server method from server operating parameters and the
 * method's own flag. The debug mode, the temporary directory for generated files and the
 * server-wide warnings-as-errors parameter are read again on every call. The referenced assemblies
 * folder is the server's mapped bin path. Warnings are treated as errors when the server-wide
 * parameter or the method flag is set, and otherwise when the method id matches an entry in a
 * fixed name list.
 */
using System;
using System.IO;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.MethodEvaluation.Compilers.Abstractions;
using Microsoft.VisualBasic.CompilerServices;

namespace Aras.Server.MethodEvaluation.Compilers
{
    internal class CompilationConfigurationBuilder : ICompilationConfigurationBuilder
    {
        /// <summary>
        /// This list is checked only when neither the server parameter nor the method flag has
        /// turned warnings-as-errors on, and a match turns it on. An entry must equal the whole id
        /// exactly and with the same case, so 'checkChars' matches but 'CheckChars' does not.
        /// </summary>
        private static readonly string[] MethodsThatCompileWithoutWarnings =
        {
            "Methods Summary",
            "Add to select vault_url_pattern",
            "Activity2Update Validation",
            "APQP_isValueInList",
            "APQP_unlockAllGrid",
            "APQP_onAfterAddPartChar",
            "APQP_onBeforeAddUpdatePP",
            "Associate files",
            "Build Dashboard",
            "Business Calendar Compile",
            "Calculate Metric Value",
            "CAD init mass conversion",
            "CAD native clean props",
            "CAD native init dependencies",
            "CAD native set props",
            "Calculate Average Release Time",
            "Cause Occurrence Frequency",
            "checkChars",
            "Check if parent is CAD",
            "Check,Setup Project For Update",
            "configuration_onafterget",
            "ConflictDetection_NO_PERMISSION",
            "ConflictDetection_NOT_LATEST",
            "ConflictDetection_NOT_LOCKED",
            "ConflictDetection_NOT_UNIQUE",
            "Control Detection Frequency",
            "Core_ItemTypeHistoryConfigReport",
            "dailyUpdate",
            "Effect Severity Frequency",
            "FE_ChangeFileName",
            "FE_CopyFileToContainer",
            "FE_DeleteFileExchangePackageFile",
            "FE_GetFilesFromItemtype",
            "FE_GetItemTypeForDilaogAddFile",
            "FE_PromoteFileExchangePackage",
            "FE_SaveAsFileExchangePackage",
            "FE_SetFilePackageProperties",
            "FE_SetInitValueToPackageFiles",
            "FE_UpdateFileExchangePackage",
            "FE_UpdatePackageAfterAssignTeam",
            "FeatureLicenseKeyedName",
            "FMEA_Action_checkIsAlias",
            "Identity Membership Report",
            "ItemType Definition Report",
            "GetClassWhereUsed",
            "GroupResubmitReplicationTxn",
            "History_whereTemplateUsed",
            "Identity_IsClassificationValid",
            "IdentityMemberValidation",
            "OnAfterAddActivityAssignment",
            "OnAfterGet_Operation",
            "onBeforeAddReadPriority",
            "OnBeforeAddSequence",
            "onBeforeAddUpdateLocated",
            "OnBeforeAddUpdateSavedSearch",
            "onBeforeAddVariable",
            "onCompleteActivity",
            "onAfterUpdate FMEA Acion",
            "OnBeforeLockFMEA",
            "RenameFile",
            "Schedule Project",
            "Update Project",
            "UpdateActivity2",
            "Validate Activity2 Assignment",
            "PE_CheckChangeItemUsage",
            "PE_clean_has_change_pending_prop",
            "PE_clean_has_files_prop",
            "PE_CreateNewRevision",
            "PE_DynamicWorkflowAssignments",
            "PE_EditAML",
            "PE_EnforceSharedFile",
            "PE_GetResolvedStructure",
            "PE_ManualRelease",
            "PE_MCO_PostReleasedHandler",
            "PE_MCOAffectedPartPromotion",
            "PE_OnChangeItemReleased",
            "PE_populate_related_id_item",
            "PE_RollupAllPartsInDB",
            "PE_SearchPartCircularReferences",
            "PE_update_has_files_flag",
            "PM_onAfterUpdateAct2Assgmnts",
            "Project Rollup",
            "PM_hndle_scheduling_update_modes",
            "PM_SU_modes_onAfterUnlock",
            "restrictAffectedTypeOnServer",
            "ResubmitReplicationTxn",
            "Set Federated Prop vault_url",
            "Set Release Date",
            "ShowProjectInternals",
            "Task AfterGet",
            "Task BeforeGet",
            "TeamIdentity_IsTeamRoleValid",
        };

        private readonly IServerEnvironment _serverEnvironment;

        public CompilationConfigurationBuilder(IServerEnvironment serverEnvironment) => this._serverEnvironment = serverEnvironment;

        public ServerMethodCompilationOptions GetCompilationConfiguration(ServerMethodAssemblyInfo assemblyInfo,
            CacheMethodInfo method)
        {
            var serverConfig = this._serverEnvironment.ServerConfig;
            // Conversions.ToBoolean parses the parameter text, so values such as 'true' or 'False'
            // work. Text it cannot convert throws InvalidCastException rather than falling back to
            // false.
            var shouldCompileWithDebugFlag = Conversions.ToBoolean(serverConfig.GetOperatingParameter("DebugServerMethod", @"false"));
            // The system temp path is passed as the default, and this method does not check that
            // the directory exists.
            var tempFolder = Conversions.ToString(serverConfig.GetOperatingParameter("ServerMethodTempDir", Path.GetTempPath()));
            // The method-level flag is ORed in, so a method can opt in while the server-wide
            // parameter is false, but it cannot opt out while that parameter is true.
            var treatWarningsAsErrors = Conversions.ToBoolean(serverConfig.GetOperatingParameter("TreatMethodWarningsAsErrors", @"false")) ||
                                        method.TreatWarningsAsErrors;

            // The list lookup is skipped once either source has set the flag, because the result
            // could only stay true.
            if (!treatWarningsAsErrors)
            {
                treatWarningsAsErrors = GetTreatWarningAsErrorSettingForSpecificMethod(assemblyInfo.MethodId);
            }

            return new ServerMethodCompilationOptions(assemblyInfo)
            {
                TreatWarningsAsErrors = treatWarningsAsErrors,
                AssemblyTempDirectory = tempFolder,
                IsDebug = shouldCompileWithDebugFlag,
                ReferencedAssembliesLocation = this._serverEnvironment.ServerMapPath(@"bin"),
            };
        }

        /// <summary>
        /// A linear search with default string equality, which is ordinal. It returns true only for
        /// an exact match, and false for null, since the list holds no null entry.
        /// </summary>
        private static bool GetTreatWarningAsErrorSettingForSpecificMethod(string methodName)
            => Array.IndexOf(MethodsThatCompileWithoutWarnings, methodName) != -1;
    }
}
