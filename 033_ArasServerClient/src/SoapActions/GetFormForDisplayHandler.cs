/*
 * Returns a form's display definition. It finds the first Item of type Form in the request and
 * resolves its id, directly or by name through the form cache. A fixed get query then fetches the
 * form with its events, body, fields and field events, and the returned Item is copied under the
 * output's result element. A missing Form item is reported as a fault written into the output. A
 * missing id and name throws, as does any fault returned by the get call.
 */
using Autofac;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using System.Xml;
using Aras.Server.Client.Abstractions.Internal;

namespace Aras.Server.Client.SoapActions
{
    internal sealed class GetFormForDisplayHandler : IActionHandler<GetFormForDisplay>
    {
        private readonly IErrorLookup _errorLookup;
        private readonly IGetItem _getItem;
        private readonly ICacheForm _cacheForm;

        public GetFormForDisplayHandler(IErrorLookup errorLookup, IGetItem getItem, ICacheForm cacheForm)
        {
            _errorLookup = errorLookup;
            _getItem = getItem;
            _cacheForm = cacheForm;
        }

        public void Invoke(GetFormForDisplay action)
        {
            XmlDocument inDom = action.InDom;
            XmlDocument outDom = action.OutDom;

            // "//" searches the whole request, so the first Form Item at any depth is used; the
            // "as" cast yields null when nothing matches.
            var formElement = inDom.SelectSingleNode("//Item[@type='Form']") as XmlElement;

            // Returning right after setting the fault keeps anything else from being appended to
            // outDom.
            if (formElement == null)
            {
                Soap.SetErrorMessage(outDom, FaultCodes.Aras_GeneralServerFault, "Criteria is not specified");
                return;
            }

            string id = BaseXml.GetNodeElement(formElement, "id");
            XmlElement resultFormElement;

            // A non-empty id always takes precedence, and the name is read only when id is null or
            // empty. For example, <Item type='Form'><name>X</name></Item> resolves its id through
            // _cacheForm.GetFormIdByName("X").
            if (string.IsNullOrEmpty(id))
            {
                var formName = BaseXml.GetNodeElement(formElement, "name");
                if (string.IsNullOrEmpty(formName))
                {
                    throw ServerExceptionFactory.Create(_errorLookup, typeof(MissingCriteriaException));
                }
                id = _cacheForm.GetFormIdByName(formName);
            }

            resultFormElement = GetFormForDisplay_Implementation(id);
            // resultFormElement belongs to the get call's result document, so it must be
            // deep-imported into outDom before it can be appended.
            Soap.MakeBordersImplementation(outDom).AppendChild(outDom.ImportNode(resultFormElement, true));
        }

        /// <summary>
        /// Sends one nested get request: the form's own properties, Form Event relationships with
        /// their related methods, and Body relationships whose Field items carry Field Event
        /// relationships with their methods.
        /// </summary>
        private XmlElement GetFormForDisplay_Implementation(string id)
        {
            // The id is set as element text after parsing rather than concatenated into the XML
            // string, so its characters cannot alter the request's structure.
            XmlDocument sendItemDom = BaseXml
                .CreateNewXMLDocument(
                    "<Item type='Form' action='get' select='locked_by_id,keyed_name,name,description,core,stylesheet,height,width,label'>"
                    + "  <id/>"
                    + "  <Relationships>"
                    + "    <Item type='Form Event' action='get' select='keyed_name,form_event,related_id(keyed_name,name,method_type,method_code)' isCriteria='0'/>"
                    + "    <Item type='Body' action='get' select='keyed_name,bg_color,bg_image,bg_repeat,bg_attach,css' isCriteria='0'>"
                    + "      <Relationships>"
                    + "        <Item type='Field' action='get' select='keyed_name,name,css,orientation,list_no_blank,field_type,propertytype_id,tab_index,tab_stop,is_visible,text_align,font_color,positioning,z_index,x,y,width,height,clip_rectangle,clip_overflow,border_width,legend,label_position,label,default_value,font_family,font_size,font_weight,bg_color,display_length,textarea_rows,textarea_cols,listbox_size,html_code,is_disabled,container,sort_order,display_length_unit,xclass_field_width,xclass_text_width,show_help' isCriteria='0'>"
                    + "          <Relationships>"
                    + "            <Item type='Field Event' action='get' select='keyed_name,field_event,related_id(keyed_name,name,method_type,method_code)' isCriteria='0'/>"
                    + "          </Relationships>"
                    + "        </Item>"
                    + "      </Relationships>"
                    + "    </Item>"
                    + "  </Relationships>"
                    + "</Item>");
            ((XmlElement)sendItemDom.DocumentElement.SelectSingleNode("id")).InnerText = id;
            XmlDocument resultDom = BaseXml.CreateNewXMLDocument();
            _getItem.GetItem(sendItemDom, resultDom);
            // Any fault in the response throws with the whole result document attached. Otherwise
            // the single response Item is returned, and GetNotNullResponseItem is given the error
            // lookup for its own failure case.
            if (Soap.HasAnyFault(resultDom))
            {
                throw new InnovatorServerException(resultDom);
            }
            return Soap.GetNotNullResponseItem(resultDom, _errorLookup);
        }
    }
}
