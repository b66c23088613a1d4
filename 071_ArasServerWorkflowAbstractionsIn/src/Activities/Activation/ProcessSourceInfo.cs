/*
 * A readonly value that groups three source strings; record struct equality compares all three.
 */
namespace Aras.Server.Workflow.Abstractions.Internal.Activities.Activation;

public readonly record struct ProcessSourceInfo(string SourceItName, string SourceItid, string SourceItemId);
