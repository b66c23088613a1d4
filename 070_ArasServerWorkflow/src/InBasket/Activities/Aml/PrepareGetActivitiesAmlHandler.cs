/*
 * Builds the AML get request used to load in-basket activities by id. The optimized form asks only
 * for flat activity properties. The full form also pulls open assignments with their task and
 * variable values, activity tasks and variables, and incomplete process paths, ordered by
 * active_date.
 */
using System.Xml;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Workflow.Abstractions.Internal.InBasket.Activities.Aml;

#nullable enable

namespace Aras.Server.Workflow.InBasket.Activities.Aml
{
  internal sealed class PrepareGetActivitiesAmlHandler : IActionHandler<PrepareGetActivitiesAml, XmlDocument>
  {
    public XmlDocument Invoke(PrepareGetActivitiesAml action)
    {
      XmlDocument outDomGetApplyActivities = BaseXml.CreateNewXMLDocument();
      // Optimized requests skip every relationship and the ordering, so they return activity
      // properties only.
      if (action.Optimized)
      {
        outDomGetApplyActivities.LoadXml(
          "<Item type='Activity' action='get' select='name,keyed_name,can_delegate,can_refuse,state,message,active_date,label' />");
      }
      else
      {
        outDomGetApplyActivities.LoadXml(
          "<Item type='Activity' action='get' select='name,keyed_name,can_delegate,can_refuse,state,message,active_date,label' orderBy='active_date'>" +
          "	<Relationships>" +
          "		<Item type='Activity Assignment' select='comments' isCriteria='0'>" +
          "			<closed_on condition='is null' />" +
          "			<Relationships>" +
          "				<Item type='Activity Task Value' select='task,completed_on' />" +
          "				<Item type='Activity Variable Value' select='variable, value' orderBy='sort_order, value' />" +
          "			</Relationships>" +
          "		</Item>" +
          "		<Item type='Activity Task' select='sequence,is_required,description' />" +
          "		<Item type='Activity Variable' select='is_hidden,sequence,name,datatype,source,is_required' />" +
          "		<Item type='Workflow Process Path' select='name, authentication' isCriteria='0'>" +
          "			<is_complete>0</is_complete>" +
          "			<related_id>" +
          "				<Item type='Activity' select='id'>" +
          "					<cloned_as condition='is null'></cloned_as>" +
          "				</Item>" +
          "			</related_id>" +
          "		</Item>" +
          "	</Relationships></Item>");
      }

      // append activities
      List<string> ids = action.ActivitiesIds;
      // Several ids go into one comma-joined idlist, for example ["A","B"] gives idlist="A,B"; a
      // single id uses the id attribute. At least one id is required, since an empty list makes
      // ids[0] throw.
      if (ids.Count > 1)
      {
        outDomGetApplyActivities.DocumentElement!.SetAttribute("idlist", string.Join(",", ids));
      }
      else
      {
        outDomGetApplyActivities.DocumentElement!.SetAttribute("id", ids[0]);
      }

      return outDomGetApplyActivities;
    }
  }
}
