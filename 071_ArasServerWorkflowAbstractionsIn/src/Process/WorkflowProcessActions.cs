/*
 * Requests that instantiate, start and promote workflow processes. Two are built from item XML
 * plus an output XmlDocument, two from a map id or item XML with optional extra parameters, and
 * PromoteProcess pairs a process with a target state. None of them declares a result type. Every
 * XmlDocument argument is held by reference and is neither copied nor created here.
 */
using Aras.Mediator; // Required for IAction
using Aras.Server.Core.Abstractions.Internal; // Required for attributes
using System.Collections.Generic;
using System.Xml; // Required for XmlDocument

namespace Aras.Server.Workflow.Abstractions.Internal.Process
{
    public sealed class InstantiateWorkflow : IAction
    {
        /// <summary>
        /// This shorter form forwards a null AdditionalParams, so a handler sees null rather than
        /// an empty dictionary.
        /// </summary>
        public InstantiateWorkflow(string workflowMapId, string typeName, string itemId, XmlDocument outDom)
            : this(workflowMapId, typeName, itemId, additionalParams: null, outDom) { }

        public InstantiateWorkflow(string workflowMapId, string typeName, string itemId, Dictionary<string, string> additionalParams, XmlDocument outDom)
        {
            this.WorkflowMapId = workflowMapId;
            this.TypeName = typeName;
            this.ItemId = itemId;
            this.AdditionalParams = additionalParams;
            this.OutDom = outDom;
        }

        public string WorkflowMapId { get; }

        public string TypeName { get; }

        public string ItemId { get; }

        /// <summary>
        /// This is a concrete Dictionary here, whereas InstantiateWorkflowByXml takes an
        /// IDictionary; it is null when the four-argument constructor is used.
        /// </summary>
        public Dictionary<string, string> AdditionalParams { get; }

        /// <summary>
        /// Holds the caller's document reference as passed, so a null argument stays null.
        /// </summary>
        public XmlDocument OutDom { get; }
    }

    [ItemAction("instantiateWorkflow")]
    [SoapAction("InstantiateWorkflow")]
    public sealed class InstantiateWorkflowByXml: IAction
    {
        /// <summary>
        /// Chains to the three-argument constructor with null extra parameters, so AdditionalParams
        /// is null for requests built this way.
        /// </summary>
        public InstantiateWorkflowByXml(XmlDocument itemDom, XmlDocument responseDom)
                   : this(itemDom, additionalParams: null, responseDom)
        {
            this.ItemDom = itemDom;
            this.ResponseDom = responseDom;
        }

        public InstantiateWorkflowByXml(XmlDocument itemDom, IDictionary<string, string> additionalParams, XmlDocument responseDom)
        {
            this.ItemDom = itemDom;
            this.AdditionalParams = additionalParams;
            this.ResponseDom = responseDom;
        }

        public XmlDocument ItemDom { get; }

        public IDictionary<string, string> AdditionalParams { get; }

        public XmlDocument ResponseDom { get; }
    }

    /// <summary>
    /// Same shape as CloseOrCancelProcess: a process and a target state string, both stored
    /// unchecked.
    /// </summary>
    public sealed class PromoteProcess : IAction
    {
        public PromoteProcess(WorkflowProcess process, string toState)
        {
            this.Process = process;
            this.ToState = toState;
        }

        public WorkflowProcess Process { get; }
        public string ToState { get; }
    }

    /// <summary>
    /// Only a SoapAction name is attached here, unlike StartWorkflow, which also carries an
    /// ItemAction name.
    /// </summary>
    [SoapAction("StartNamedWorkflow")]
    public sealed class StartNamedWorkflow : IAction
    {
        /// <summary>
        /// Both documents are held by reference and are neither parsed nor validated on
        /// construction.
        /// </summary>
        public StartNamedWorkflow(XmlDocument itemDom, XmlDocument outDom)
        {
            this.ItemDom = itemDom;
            this.OutDom = outDom;
        }

        public XmlDocument ItemDom { get; }
        public XmlDocument OutDom { get; }
    }

    [ItemAction("startWorkflow")]
    [SoapAction("StartWorkflow")]
    public sealed class StartWorkflow : IAction
    {
        public StartWorkflow(XmlDocument itemDom, XmlDocument outDom)
        {
            this.ItemDom = itemDom;
            this.OutDom = outDom;
        }

        public XmlDocument ItemDom { get; }
        public XmlDocument OutDom { get; }
    }
}
