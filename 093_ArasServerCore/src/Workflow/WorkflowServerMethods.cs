/*
 * Declares one interface per workflow activity event: activate, assign, close, delegate, due,
 * escalate, refuse, remind and vote. Each has a single FNCMethod with the same parameters except
 * the event-args type. A method class implements the interface for the event it handles, which
 * gives the caller a typed way to invoke it.
 */
using System.Xml;
using Aras.IOM;

namespace Aras.Workflow
{
    // The contracts a compiled workflow server method class implements, one for each activity event.

    public interface IOnActivateServerMethod
    {
        /// <summary>
        /// Takes the server connection, the incoming document inDom, the event's arguments and a
        /// second document, outDom. The same parameter list repeats in every interface below.
        /// </summary>
        void FNCMethod(IServerConnection InnovatorServerASP, XmlDocument inDom, OnActivateEventArgs eventData, XmlDocument outDom);
    }

    public interface IOnAssignServerMethod
    {
        void FNCMethod(IServerConnection InnovatorServerASP, XmlDocument inDom, OnAssignEventArgs eventData, XmlDocument outDom);
    }

    public interface IOnCloseServerMethod
    {
        void FNCMethod(IServerConnection InnovatorServerASP, XmlDocument inDom, OnCloseEventArgs eventData, XmlDocument outDom);
    }

    public interface IOnDelegateServerMethod
    {
        void FNCMethod(IServerConnection InnovatorServerASP, XmlDocument inDom, OnDelegateEventArgs eventData, XmlDocument outDom);
    }

    public interface IOnDueServerMethod
    {
        void FNCMethod(IServerConnection InnovatorServerASP, XmlDocument inDom, OnDueEventArgs eventData, XmlDocument outDom);
    }

    public interface IOnEscalateServerMethod
    {
        void FNCMethod(IServerConnection InnovatorServerASP, XmlDocument inDom, OnEscalateEventArgs eventData, XmlDocument outDom);
    }

    public interface IOnRefuseServerMethod
    {
        void FNCMethod(IServerConnection InnovatorServerASP, XmlDocument inDom, OnRefuseEventArgs eventData, XmlDocument outDom);
    }

    public interface IOnRemindServerMethod
    {
        void FNCMethod(IServerConnection InnovatorServerASP, XmlDocument inDom, OnRemindEventArgs eventData, XmlDocument outDom);
    }

    public interface IOnVoteServerMethod
    {
        void FNCMethod(IServerConnection InnovatorServerASP, XmlDocument inDom, OnVoteEventArgs eventData, XmlDocument outDom);
    }
}
