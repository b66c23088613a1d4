/*
 * Runs one derived-relationship conversion task. It loads the AML stored in the task's user data
 * and applies dr_GenerateDerivedRelationships under the Administrators identity. It then confirms
 * the task still exists before reporting. Errors become exceptions, an empty result is returned as
 * the SOAP result, and any other result is wrapped in an Item element and loaded into outDom.
 */
using System;
using System.Xml;

using Aras.Cryptography;
using Aras.IOM;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.ConversionFramework.Models;

namespace Aras.DerivedRelationships
{
  internal sealed class DerivedRelationshipConversionTaskOnConvert : IInternalMethod
  {
    private readonly Innovator _innovator;
    private readonly ISecurityPermissions _securityPermissions;
    private readonly IErrorLookup _errorLookup;

    public DerivedRelationshipConversionTaskOnConvert(
        IServerConnection iomConnection,
        ISecurityPermissions securityPermissions,
        IErrorLookup errorLookup) : this(
    IomFactory.CreateInnovator(iomConnection),
        securityPermissions,
        errorLookup)
    { }

    public DerivedRelationshipConversionTaskOnConvert(
        Innovator innovator,
        ISecurityPermissions secPermissions,
        IErrorLookup errorLookup)
    {
      _innovator = innovator;
      _securityPermissions = secPermissions;
      _errorLookup = errorLookup;
    }

    public void Main(XmlDocument inDom, XmlDocument outDom, object eventData)
    {
      ConversionTask requestConversionTask = CreateConversionTask(inDom);
      //ConversionTask userData attribute has a value that has been 
      //serialized to XML.
      string userData = requestConversionTask.UserData;
      Item userDataItem = _innovator.newItem();
      // The user data must be AML that loadAML accepts; it becomes the item on which the
      // generation action is applied.
      userDataItem.loadAML(userData);

      // The granted identity lasts only for the using block and is released when the block exits,
      // including when one of the throws below leaves it.
      using (_securityPermissions.GrantIdentity(SysIdentities.Administrators))
      {
        //call server soap action to generate DRs and UDRs
        var generatedDerivedRelationshipResult = userDataItem
                .apply("dr_GenerateDerivedRelationships");

        // Existence is checked after generation, so a task deleted meanwhile throws even when
        // generation itself succeeded.
        Item conversionTask = _innovator.newItem("ConversionTask", "get");
        conversionTask.setID(requestConversionTask.ID);
        if (conversionTask.apply().isEmpty())
        {
          throw new InvalidOperationException("The ConversionTask was removed");
        }

        // An error is raised as this method's fault, so the task's runner sees the generation fail.
        if (generatedDerivedRelationshipResult.isError())
        {
          throw new InnovatorServerException(generatedDerivedRelationshipResult.dom);
        }

        string conversionResult = generatedDerivedRelationshipResult.getResult();
        // An empty result is passed back unchanged as the SOAP result.
        if (string.IsNullOrEmpty(conversionResult))
        {
          Soap.SetResult(outDom, conversionResult);
          return;
        }

        // The result text is inserted raw, so it must form well-formed XML under the single Item
        // root. Otherwise LoadXml throws, and on success the whole previous outDom content is
        // replaced.
        string convertResult = string.Format("<Item>{0}</Item>", conversionResult);
        outDom.LoadXml(convertResult);
      }
    }

    private ConversionTask CreateConversionTask(XmlDocument inDom)
    {
      XmlElement notNullRequestItem = Soap.GetNotNullRequestItem(inDom, _errorLookup);
      Item conversionTaskItem = _innovator.newItem();
      conversionTaskItem.dom = inDom;
      conversionTaskItem.node = notNullRequestItem;

      return new ConversionTask { Item = conversionTaskItem };
    }
  }
}
