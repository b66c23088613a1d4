/*
 * Answers a request for a configurable grid's metadata. It reads the Grid id from the request and
 * fetches the Grid with its method, columns, column events and grid events in one get. It then
 * writes one combined XML answer. Two passes walk the same Grid Column list. The first resolves
 * each column's absolute xpath and property, and collects headers, column attributes, list values
 * and the levels string. The second emits an XSLT stylesheet that turns item XML into grid rows,
 * using the props array the first pass filled. A last loop writes per-column property details, and
 * the parsed result replaces the content of the response body.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using Aras.IOM;
using Aras.Mediator;
using Aras.Server.Client.Abstractions.Internal;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Client.SoapActions
{
	/// <summary>
	/// Keeps no per-request state; every builder and array lives inside Invoke, so each call starts
	/// from empty buffers.
	/// </summary>
	internal sealed class GetConfigurableGridMetadataHandler : IActionHandler<GetConfigurableGridMetadata>
	{
		private readonly ICacheItemType _cacheItemType;

		/// <summary>
		/// Looks up a property by item type id and property name for columns whose datatype is
		/// default.
		/// </summary>
		private readonly ICacheProperties _cacheProperties;

		private readonly IErrorLookup _errorLookup;

		private readonly IGetItem _getItem;

		/// <summary>
		/// Used only to build an Innovator whose session context supplies UI date patterns.
		/// </summary>
		private readonly IServerConnection _iomConnection;

		private readonly ISessionI18nProvider _sessionI18NProvider;

		/// <summary>
		/// Dispatches AppendListValues, which writes list values into the list buffers.
		/// </summary>
		private readonly IActionProcessor _actionProcessor;

		public GetConfigurableGridMetadataHandler(
			ICacheItemType cacheItemType,
			ICacheProperties cacheProperties,
			IErrorLookup errorLookup,
			IGetItem getItem,
			IServerConnection iomConnection,
			ISessionI18nProvider sessionI18NProvider,
			IActionProcessor actionProcessor)
		{
			_cacheItemType = cacheItemType;
			_cacheProperties = cacheProperties;
			_errorLookup = errorLookup;
			_getItem = getItem;
			_iomConnection = iomConnection;
			_sessionI18NProvider = sessionI18NProvider;
			_actionProcessor = actionProcessor;
		}

		/// <summary>
		/// On success the response body holds grid, xslt, columns and lists elements, in that
		/// order. Each early error writes a fault into action.OutDom and returns.
		/// </summary>
		public void Invoke(GetConfigurableGridMetadata action)
		{
			var outDom = action.OutDom;

			// The whole request is searched for the first Grid item; only its id is used
			// afterwards.
			XmlElement xGrid = (XmlElement)action.InDom.SelectSingleNode("//Item[@type='Grid']");
			if (xGrid == null)
			{
				Soap.SetErrorMessage(outDom, FaultCodes.Aras_GeneralServerFault, "Criteria is not specified");
				return;
			}
			string gridId = XmlItem.GetNotEmptyId(xGrid, _errorLookup);

			XmlDocument gridDom = BaseXml.CreateNewXMLDocument();
			XmlDocument getResultDom = BaseXml.CreateNewXMLDocument();

			var innovator = new Innovator(_iomConnection);

			string gridGetQuery = @"<Item type='Grid' action='get' select='name,query,method,merge_path'><id>{0}</id><method><Item type='Method' action='get' select='method_type' isCriteria='0'/></method><Relationships><Item type='Grid Column' action='get' select='visible,label,width,align,xpath,property,starts_nested_row,datatype,sort,select_query,select_method,source_form,sort_order' isCriteria='0'><Relationships><Item type='Column Event' action='get' select='grid_event,related_id,sort_order' isCriteria='0'><related_id><Item type='Method' select='method_code' isCriteria='0'/></related_id></Item></Relationships></Item><Item type='Configurable Grid Event' action='get' select='grid_event,related_id,sort_order' isCriteria='0'><related_id><Item type='Method' select='method_code' isCriteria='0'/></related_id></Item></Relationships></Item>";
			// {0} is the only brace pair in the query text, so Format inserts the id and nothing
			// else.
			gridGetQuery = string.Format(CultureInfo.InvariantCulture, gridGetQuery, gridId);

			gridDom.LoadXml(gridGetQuery);
			_getItem.GetItem(gridDom, getResultDom);

			if (Soap.HasAnyFault(getResultDom))
			{
				// The get result, including its fault details, becomes the response unchanged.
				BaseXml.CopyXmlDocument(outDom, getResultDom);

				// All fault codes to Aras_GeneralServerFault
				if (Soap.HasZeroFault(outDom))
				{
					Soap.SetFaultCode(outDom, FaultCodes.Aras_GeneralServerFault);
				}

				return;
			}

			// From here xGrid is the fetched Grid, not the request criteria; its OuterXml is
			// echoed to the client inside <grid>.
			xGrid = Soap.GetNotNullResponseItem(getResultDom, _errorLookup);
			string gridMethodId = BaseXml.GetNodeElement(xGrid, "method");
			string gridQuery = BaseXml.GetNodeElement(xGrid, "query");

			// The grid needs a data source: at least one of method or query must be non-empty.
			if (string.IsNullOrEmpty(gridMethodId) && string.IsNullOrEmpty(gridQuery))
			{
				Soap.SetErrorMessage(outDom, FaultCodes.Aras_GeneralServerFault, "Neither query nor method is specified for the Grid");
				return;
			}

			StringBuilder sbOut = new StringBuilder();
			sbOut.Append("<grid>");
			sbOut.Append(xGrid.OuterXml);
			sbOut.Append("</grid>");

			// Columns are used in the order the result returns them. Index i is the column order,
			// the list id, the COMBO/MV_LIST suffix and the tt variable suffix, so both passes
			// must walk this same list.
			XmlNodeList colNodeList = xGrid.SelectNodes("Relationships/Item[@type='Grid Column']");
			StringBuilder sbLevels = new StringBuilder();
			StringBuilder sbLists = new StringBuilder();
			StringBuilder sbExtraColumnInfo = new StringBuilder();
			StringBuilder sbHeaders = new StringBuilder();
			StringBuilder sbColumnAttributes = new StringBuilder();
			int length = colNodeList.Count;
			// props[i] is set only when a default-typed column's property is found in the cache.
			// Later passes treat null as an unknown type.
			PropertyInfo[] props = new PropertyInfo[length];
			// Absolute xpath per column, written into the final <columns> section.
			string[] xpaths = new string[length];
			// Prefix built from every nested-row xpath seen so far, each followed by '/'. It only
			// grows, so each nested row lies inside all earlier ones.
			string curN = string.Empty;
			// Number of columns in the current row level.
			int nLevel = 0;
			// Matches a whole predicate of the form @type='Name' or @type="Name", where the name
			// is made of word characters and spaces, and captures the name.
			Regex rTypename = new Regex(@"^@type=['""]([\w ]+)['""]$");
			for (int i = 0; i <= length - 1; i++)
			{
				XmlElement el = (XmlElement)colNodeList.Item(i);

				string cLabel = BaseXml.GetNodeElement(el, "label");
				string xpath = BaseXml.GetNodeElement(el, "xpath");
				string propName = BaseXml.GetNodeElement(el, "property");

				// --- calc xpaths and adjust counts of levels ---
				if (string.Equals(BaseXml.GetNodeElement(el, "starts_nested_row"), "1", StringComparison.Ordinal))
				{
					// A nested-row column moves the base path down to its own xpath, and then
					// points at that node itself as '.'.
					curN += xpath + "/";
					xpath = ".";
					if (i > 0)
					{
						// The count is flushed only for i > 0, so a nested row at the first column
						// does not add an empty leading level.
						sbLevels.Append(nLevel);
						sbLevels.Append('|');
						nLevel = 0;
					}
				}
				nLevel++;

				// Example: base Relationships/Item[@type='Part BOM']/ plus xpath '.' gives
				// Relationships/Item[@type='Part BOM']/. with the trailing '/.' cut off. Inner
				// '/./' collapse to '/' and double quotes become single quotes.
				string curXpath = curN + xpath;
				if (curXpath.EndsWith("/.", StringComparison.Ordinal))
				{
					curXpath = curXpath.Substring(0, curXpath.Length - 2);
				}
				curXpath = curXpath.Replace("/./", "/", StringComparison.Ordinal).Replace("\"", "'", StringComparison.Ordinal);
				xpaths[i] = curXpath;

				// --- calc edit attribute ---

				string dataSourceName = string.Empty;
				// Set when this column already got a filled <list> element, so the empty one below
				// is not added too.
				bool listAdded = false;
				// Ends as NOEDIT, FIELD, File, COMBO:i or MV_LIST:i and is written as the column's
				// edit attribute.
				string edit_attr = string.Empty;
				// Either empty or extra attribute text with a leading space, appended to the
				// column element as is.
				string sortAttri = string.Empty;
				string dataType = BaseXml.GetNodeElement(el, "datatype");

				var propInfo = new PropertyInfo { Name = propName };
				// This property is built with only its name set, so this check depends
				// only on what PropertyInfo defaults to.
				if (propInfo.NotUpdatable)
				{
					edit_attr = "NOEDIT";
				}
				else
				{
					// Only default columns are typed through the caches. Their item type comes
					// from the last @type predicate found at the end of the absolute xpath.
					if (string.Equals(dataType, "default", StringComparison.Ordinal))
					{
						//The default processin  Handling of left too deep xpaths. 
						//We have to cover xpath='Item[@type='Test']/plot[@type='Test']'
						bool named_typename_found = false;
						bool typename_found = curXpath.EndsWith("]", StringComparison.Ordinal);
						string strTypename = string.Empty;
						if (typename_found)
						{
							// The scan starts one past the end. Each outer pass treats the
							// character just before the current '[' as the closing bracket of the
							// next predicate to the left.
							int indexOfOpenBracket = curXpath.Length;
							while (typename_found && !named_typename_found)
							{
								int indexOfCloseBracket = indexOfOpenBracket - 1;
								indexOfOpenBracket = indexOfCloseBracket;
								int nestedCloseBracketIndex;
								do
								{
									// If a ']' lies between the found '[' and the search start,
									// that '[' opens an inner predicate. The search continues
									// further left until no ']' is in between.
									int searchStart = indexOfOpenBracket - 1;
									indexOfOpenBracket = curXpath.LastIndexOf("[", searchStart, StringComparison.Ordinal);
									nestedCloseBracketIndex = curXpath.LastIndexOf("]", searchStart, StringComparison.Ordinal);
								} while (nestedCloseBracketIndex > indexOfOpenBracket);

								if (indexOfOpenBracket < 1)
								{
									typename_found = false;		// If '[' symbol is not found or '[' symbol is first symbol force quit.
								}
								else
								{
									// Text strictly between the brackets. Example: for
									// Item[@type='Part'] (length 18) the close is at 17 and the
									// open at 4, giving @type='Part'.
									string strBrackets = curXpath.Substring(indexOfOpenBracket + 1, indexOfCloseBracket - 1 - indexOfOpenBracket);
									// now strBrackets contains such format @type='your_type'
									MatchCollection mc = rTypename.Matches(strBrackets);
									named_typename_found = mc.Count == 1;
									if (named_typename_found)
									{
										strTypename = mc[0].Groups[1].Value;
									}
									else
									{
										// A predicate that is not a type is skipped only when
										// another predicate sits right before it, as in
										// Item[@type='Part'][@id='X']. Otherwise the scan ends
										// without a type name.
										typename_found = string.Equals(curXpath[indexOfOpenBracket - 1].ToString(), "]", StringComparison.Ordinal);
									}
								}
							}
						}

						PropertyInfo cacheProp = null;
						if (named_typename_found)
						{
							// The type is looked up by name and the property by the type's id plus
							// the column's property name. A miss at either step leaves the column
							// undefined and NOEDIT.
							ItemTypeInfo itemType = _cacheItemType.TryGetItemType(CriteriaType.Name, strTypename);
							named_typename_found = itemType != null;
							if (named_typename_found)
							{
								cacheProp = _cacheProperties.GetPropertyInfo(itemType.Id, propName);
								named_typename_found = cacheProp != null;
							}
						}

						if (named_typename_found)
						{
							var cacheType = cacheProp.DataType;
							// Only this branch fills props[i], so only resolved default columns
							// get typed rendering and details later.
							props[i] = cacheProp;
							if (cacheProp.IsFederated || (cacheType == InnovatorDataType.Foreign) ||
								(cacheType == InnovatorDataType.Sequence))
							{
								edit_attr = "NOEDIT";
							}
							else if ((cacheType == InnovatorDataType.ColorList) ||
								(cacheType == InnovatorDataType.List) ||
								(cacheType == InnovatorDataType.FilterList) ||
								(cacheType == InnovatorDataType.MultiValueList))
							{
								sbLists.Append("<list id='");
								sbLists.Append(i);
								sbLists.Append("'>");
								// AppendListValues fills this list element and also receives
								// sbExtraColumnInfo, which ends up inside <lists>.
								_actionProcessor.Process(new AppendListValues(sbLists, sbExtraColumnInfo, cacheProp));
								sbLists.Append("</list>");
								// Example: a List property in column 3 gets <list id='3'> and edit
								// COMBO:3; a MultiValueList in that column gets MV_LIST:3 instead.
								edit_attr = "COMBO:" + i.ToString(CultureInfo.InvariantCulture);
								if (cacheType == InnovatorDataType.MultiValueList)
								{
									edit_attr = "MV_LIST:" + i.ToString(CultureInfo.InvariantCulture);
								}
								listAdded = true;
							}
							else if (cacheType == InnovatorDataType.Date)
							{
								// Date columns sort as dates using the session's UI date pattern
								// for the property's pattern and the session locale. Both values
								// are escaped for use in an attribute.
								sortAttri = string.Format(CultureInfo.InvariantCulture, " sort='DATE' inputformat='{0}' locale='{1}'",
									BaseXml.EscapeXml(innovator.getI18NSessionContext().GetUIDatePattern(cacheProp.Pattern)),
									BaseXml.EscapeXml(_sessionI18NProvider.GetSessionI18nContext().GetLocale()));
								edit_attr = "FIELD";
							}
							else if ((cacheType == InnovatorDataType.Integer) ||
								(cacheType == InnovatorDataType.Float) ||
								(cacheType == InnovatorDataType.Decimal))
							{
								// Numeric columns sort numerically using the session locale.
								sortAttri = string.Format(CultureInfo.InvariantCulture, " sort='NUMERIC' locale='{0}'",
									BaseXml.EscapeXml(_sessionI18NProvider.GetSessionI18nContext().GetLocale()));
								edit_attr = "FIELD";
							}
							else if (cacheType == InnovatorDataType.Item)
							{
								// The data source type's name is sent as dataSourceName. File data
								// sources get the edit value File, and so no empty list.
								ItemTypeInfo dataSourceInfo = _cacheItemType.GetItemType(CriteriaType.Id, cacheProp.DataSource);
								dataSourceName = dataSourceInfo.Name;
								edit_attr = (dataSourceInfo != null && dataSourceInfo.Name == "File") ? "File" : "FIELD";
							}
							else
							{
								edit_attr = "FIELD";
							}
							if (!cacheProp.IsFederated && ((cacheType == InnovatorDataType.Item) ||
								(cacheType == InnovatorDataType.Date) ||
								(cacheType == InnovatorDataType.Color) ||
								(cacheType == InnovatorDataType.Image) ||
								(cacheType == InnovatorDataType.Text) ||
								(cacheType == InnovatorDataType.FormattedText)))
							{
								// There is special processing for these data types in the client
								cLabel += " [...]";
							}
						}
						else
						{
							// the property is not defined in the database
							edit_attr = "NOEDIT";
						}
					}
					else if (string.Equals(dataType, "federated", StringComparison.Ordinal))
					{
						//We don't support this column type.
						edit_attr = "NOEDIT";
					}
					else
					{
						// Any other datatype is plainly editable.
						edit_attr = "FIELD";

						// Particular datatype doesn't require additional processing on client, but popup selection of values is offerred.
						if (string.Equals(dataType, "unbound_multi", StringComparison.Ordinal) ||
							string.Equals(dataType, "bound_multi", StringComparison.Ordinal) ||
							string.Equals(dataType, "bound_select", StringComparison.Ordinal))
						{
							// Same as "..." in above, but for 3tier form.
							cLabel += " [...]";
						}
					}
				}

				// Every FIELD or list column gets a <list> element with its index, while NOEDIT
				// and File columns get none.
				if (!listAdded && string.Equals(edit_attr, "FIELD", StringComparison.Ordinal))
				{
					//Optimization: Should be added as empty list.
					sbLists.Append("<list id='");
					sbLists.Append(i);
					sbLists.Append("'/>");
				}

				sbHeaders.Append("<th align='c'>");
				// Labels are escaped, including any ' [...]' suffix added above, and every header
				// is centered.
				sbHeaders.Append(BaseXml.EscapeXml(cLabel));
				sbHeaders.Append("</th>");
				string sAlign = BaseXml.GetNodeElement(el, "align");
				string sVisible = BaseXml.GetNodeElement(el, "visible");
				string sWidth = BaseXml.GetNodeElement(el, "width");
				// A hidden column is kept but given width 0 and marked non-resizable below.
				if (string.Equals(sVisible, "0", StringComparison.Ordinal))
				{
					sWidth = "0";
				}
				// Example output: <column order='2' width='100' align='left' edit='COMBO:2'/>,
				// plus dataSourceName and sort attributes when set.
				sbColumnAttributes.Append("<column order='");
				sbColumnAttributes.Append(i);
				sbColumnAttributes.Append("' width='");
				sbColumnAttributes.Append(sWidth);
				sbColumnAttributes.Append("' ");
				if (string.Equals(sVisible, "0", StringComparison.Ordinal))
				{
					sbColumnAttributes.Append("resizable='false' ");
				}
				sbColumnAttributes.Append("align='");
				sbColumnAttributes.Append(sAlign);
				sbColumnAttributes.Append("' edit='");
				sbColumnAttributes.Append(edit_attr);
				sbColumnAttributes.Append('\'');
				if (!string.IsNullOrEmpty(dataSourceName))
				{
					sbColumnAttributes.Append(" dataSourceName='");
					sbColumnAttributes.Append(dataSourceName);
					sbColumnAttributes.Append('\'');
				}
				sbColumnAttributes.Append(sortAttri);
				sbColumnAttributes.Append("/>");
			}
			// Example: for columns A, B, C, D where only C starts a nested row, C flushes '2|', D
			// brings nLevel to 2, this adds '2|', and trimming leaves '2|2'.
			if (nLevel > 0)
			{
				sbLevels.Append(nLevel);
				sbLevels.Append('|');
			}
			if (sbLevels.Length > 0)
			{
				sbLevels.Remove(sbLevels.Length - 1, 1);
			}

			//
			// Produce additional columns which are used in editor.
			//
			sbOut.Append(@"<xslt><xsl:stylesheet version='1.0' xmlns:xsl='http://www.w3.org/1999/XSL/Transform' xmlns:msxsl='urn:schemas-microsoft-com:xslt' xmlns:aras='http://www.aras-corp.example' xmlns:specialns='specialurl'><cssfunctions_placeholder/><xsl:output method='xml' version='1.0' omit-xml-declaration='yes' encoding='UTF-8'/><xsl:template name='calcXPath'><xsl:param name='targetNd'/><xsl:param name='currentNd'/><xsl:call-template name='calcXPath_step2'><xsl:with-param name='targetCount' select='count($targetNd//*)' /><xsl:with-param name='currentNd' select='$currentNd' /></xsl:call-template></xsl:template><xsl:template name='calcXPath_step2'><xsl:param name='targetCount'/><xsl:param name='currentNd'/><xsl:if test='$targetCount &gt; count($currentNd//*)'><xsl:call-template name='calcXPath_step2'><xsl:with-param name='targetCount' select='$targetCount'/><xsl:with-param name='currentNd' select='$currentNd/..'/></xsl:call-template>/<xsl:value-of select='local-name($currentNd)'/><xsl:if test=""local-name($currentNd)='Item'""><xsl:if test='$currentNd/@type'>[@type='<xsl:value-of select='$currentNd/@type'/>']</xsl:if>[@id='<xsl:value-of select='$currentNd/@id'/>']</xsl:if></xsl:if></xsl:template>");

			// The main template emits a table whose levels attribute is the string above, then
			// headers, column attributes and list elements. Rows are then filled in TableContent
			// mode.
			sbOut.Append(@"<xsl:template match='*'><table delim='|' editable='true' levels='");
			sbOut.Append(sbLevels);
			sbOut.Append(@"' font='Dialog-9' enableHTML='false' draw_grid='true' multiselect='true' column_draggable='false' enterAsTab='false' bgInvert='true'><thead>");
			sbOut.Append(sbHeaders);
			sbOut.Append(@"</thead><columns>");
			sbOut.Append(sbColumnAttributes);
			sbOut.Append("</columns>");
			sbOut.Append(sbLists);

			sbOut.Append(@"<xsl:apply-templates select='self::*' mode='TableContent'/></table></xsl:template>");
			sbOut.Append(@"<xsl:template match='*' mode='TableContent'><xsl:for-each select=""Item");
			// The type test is written as the literal text {$RootItemTypeName}. Items that are
			// deleted or purged, or lie under such an item, are skipped.
			sbOut.Append("[@type='{$RootItemTypeName}']");
			sbOut.Append("[not(ancestor-or-self::Item[@action='delete' or @action='purge'])]");
			// id0 is the row id as a path step with type and id; pNd0 is the node that the first
			// nested row measures its path from.
			sbOut.Append(@"""><xsl:variable name='id0'>Item[@type='<xsl:value-of select='@type'/>'][@id='<xsl:value-of select='@id'/>']</xsl:variable><xsl:variable name='pNd0' select='.'/>");

			if (length > 0)
			{
				// A top-level row is opened here only when the first column does not start a
				// nested row. Otherwise the nested-row branch opens it, so exactly one <Item> is
				// open at any time.
				if (!string.Equals(BaseXml.GetNodeElement((XmlElement)colNodeList.Item(0), "starts_nested_row"), "1", StringComparison.Ordinal))
				{
					sbOut.Append("<Item><xsl:attribute name='id'><xsl:value-of select='$id0'/></xsl:attribute>");
				}
			}

			// Counts nested rows opened so far. It numbers the row variables and tells how many
			// xsl:for-each elements to close at the end.
			int createdRows = 0;
			for (int i = 0; i <= length - 1; i++)
			{
				XmlElement el = (XmlElement)colNodeList.Item(i);

				string xpath = BaseXml.GetNodeElement(el, "xpath");
				string name = BaseXml.GetNodeElement(el, "property");
				string type = BaseXml.GetNodeElement(el, "datatype");
				string startsNestedRow = BaseXml.GetNodeElement(el, "starts_nested_row");
				string varname = "tt" + i.ToString(CultureInfo.InvariantCulture);


				if (string.Equals(startsNestedRow, "1", StringComparison.Ordinal))
				{
					// handle nested rows
					createdRows++;

					// Row n uses the variables idn, pNdn and tn and refers to row n-1, so the
					// first nested row refers to id0 and pNd0 from the root loop.
					string rowSuffix = createdRows.ToString(CultureInfo.InvariantCulture);
					string rowId = "id" + rowSuffix;
					string nodeId = "pNd" + rowSuffix;
					string parentRowSuffix = (createdRows - 1).ToString(CultureInfo.InvariantCulture);
					string parentRowId = "id" + parentRowSuffix;
					string parentNodeId = "pNd" + parentRowSuffix;
					string varXPath = "t" + rowSuffix;

					// closes previous opened rows
					if (i > 0)
					{
						// The previous row is closed first, so rows come out flat, one after
						// another, and are linked only through pid.
						sbOut.Append("</Item>");
					}

					// This for-each sits inside all earlier loops, so the raw column xpath is
					// taken relative to the previous row's node, not the absolute path built in
					// the first pass.
					sbOut.Append(@"<xsl:for-each select=""");
					sbOut.Append(BaseXml.EscapeXml(xpath));
					sbOut.Append("[not(ancestor-or-self::Item[@action='delete' or @action='purge'])]");
					sbOut.Append(@"""><xsl:variable name='");
					sbOut.Append(varXPath);
					// calcXPath climbs from the current node until an ancestor has at least as
					// many descendants as the parent row node. It then writes a /name step per
					// node on the way down, adding type and id predicates for Item nodes. Example:
					// id0 plus /Relationships/Item[@type='Part BOM'][@id='B'] forms this row's id.
					sbOut.Append(@"'><xsl:call-template name='calcXPath'><xsl:with-param name='targetNd' select='$");
					sbOut.Append(parentNodeId);
					sbOut.Append(@"'/><xsl:with-param name='currentNd' select='.'/></xsl:call-template></xsl:variable><xsl:variable name='");
					sbOut.Append(nodeId);
					sbOut.Append(@"' select='.'/><xsl:variable name='");
					sbOut.Append(rowId);
					sbOut.Append(@"'><xsl:value-of select='$");
					sbOut.Append(parentRowId);
					sbOut.Append(@"'/><xsl:value-of select='$");
					sbOut.Append(varXPath);
					sbOut.Append(@"'/></xsl:variable><Item><xsl:attribute name='id'><xsl:value-of select='$");
					sbOut.Append(rowId);
					sbOut.Append(@"'/></xsl:attribute>");
					// A nested row at the first column is itself the top row, so it gets no pid.
					if (i > 0)
					{
						sbOut.Append(@"<xsl:attribute name='pid'><xsl:value-of select='$");
						sbOut.Append(parentRowId);
						sbOut.Append(@"'/></xsl:attribute>");
					}

					// The column's own value is then read relative to the nested node.
					xpath = ".";
				}

				// Taken before the property name is added; it is the xpath given to
				// itemcss_placeholder.
				string escapedXpath = BaseXml.EscapeXml(xpath);
				// Example: '.' with property name gives ./name; related_id/Item gives
				// related_id/Item/name.
				xpath += @"/" + name;

				PropertyInfo prop = null;
				InnovatorDataType dataType = default(InnovatorDataType);
				// Only default columns take a type from the first pass. All others keep the enum's
				// default value and render as plain text.
				if (string.Equals(type, "default", StringComparison.Ordinal))
				{
					// Determine type of data to provide access to editor
					prop = props[i];
					if (prop != null)
					{
						dataType = prop.DataType;
					}
				}

				// Each column binds tt<i> to its node set. Multi-value datatypes also drop deleted
				// or purged items.
				sbOut.Append(@"<xsl:variable name='");
				sbOut.Append(varname);
				sbOut.Append(@"' select=""");
				sbOut.Append(BaseXml.EscapeXml(xpath));
				if (string.Equals(type, "bound_multi", StringComparison.Ordinal) ||
					string.Equals(type, "unbound_multi", StringComparison.Ordinal))
				{
					sbOut.Append("[not(ancestor-or-self::Item[@action='delete' or @action='purge'])]");
				}
				sbOut.Append(@"""/><prop>");

				// Additional CSS styles
				sbOut.Append(@"<xsl:variable name=""item-CSS""> <itemcss_placeholder xpath=""" + escapedXpath + @"""/></xsl:variable>");
				// The css attribute is set only when the item CSS text contains '.' plus the
				// property name. Its value is $<name>CSS without its first and last characters.
				sbOut.Append(@"<xsl:if test=""contains(string($item-CSS), '." + name + @"')""><propcss_placeholder name=""" + name + @"""/><xsl:attribute name=""css""><xsl:value-of select=""substring($" + name + @"CSS, 2, string-length($" + name + @"CSS) - 2)"" /></xsl:attribute></xsl:if>");

				// Process multi-value nodes.
				bool multiNodeWrapped = !string.Equals(type, "default", StringComparison.Ordinal) ||
					(dataType != InnovatorDataType.Boolean);
				// Unless the column is default-typed with dataType Boolean, output goes into a
				// choose. An empty node set sets is_null='true'. More than one node is joined for
				// multi types or reported as invalid. The single-node rendering below goes in the
				// otherwise branch.
				if (multiNodeWrapped)
				{
					sbOut.Append(@"<xsl:choose><xsl:when test='not($");
					sbOut.Append(varname);
					sbOut.Append(@")'><xsl:attribute name='is_null'>true</xsl:attribute></xsl:when><xsl:when test='count($");
					sbOut.Append(varname);
					sbOut.Append(@") &gt; 1'>");
					if (string.Equals(type, "bound_multi", StringComparison.Ordinal) ||
						string.Equals(type, "unbound_multi", StringComparison.Ordinal))
					{
						sbOut.Append(@"<xsl:for-each select='$");
						sbOut.Append(varname);
						// Values are separated by the text &#xA; written with escaping disabled,
						// so each value shows on its own line.
						sbOut.Append(@"'><xsl:if test='position() != 1'><xsl:text disable-output-escaping='yes'>&amp;</xsl:text>#xA;</xsl:if><xsl:value-of select='.' /></xsl:for-each>");
					}
					else
					{
						sbOut.Append(@"More than one node found-definition invalid");
					}

					sbOut.Append("</xsl:when><xsl:otherwise>");
				}

				// Process single-value nodes.
				if (string.Equals(type, "default", StringComparison.Ordinal))
				{
					if ((dataType == InnovatorDataType.Boolean))
					{
						// The checkbox is written as escaped text, so it reaches the client as
						// markup inside the prop text and not as an XML element. A missing value
						// gives state 0.
						sbOut.Append(@"&lt;checkbox state=""<xsl:choose><xsl:when test='$");
						sbOut.Append(varname);
						sbOut.Append(@"'><xsl:value-of select='$");
						sbOut.Append(varname);
						sbOut.Append(@"'/></xsl:when><xsl:otherwise>0</xsl:otherwise></xsl:choose>""");
						if (prop.IsFederated)
						{
							sbOut.Append(@"disabled");
						}
						sbOut.Append(@"/&gt;");
					}
					else
					{
						if ((dataType == InnovatorDataType.Image))
						{
							sbOut.Append(@"&lt;img src=""<xsl:value-of select='$");
							sbOut.Append(varname);
							sbOut.Append(@"'/>""/&gt;");
						}
						else
						{
							if ((dataType == InnovatorDataType.Item))
							{
								// Add link to other form
								string escapedXpathToItem = BaseXml.EscapeXml(xpath);
								// The link text has the form 'TypeName','id'. The id is the
								// property's own text when it holds no nested Item, otherwise the
								// nested Item's id. discover_only on either one suppresses the
								// link, and the cell shows keyed_name.
								ItemTypeInfo typeInfo = _cacheItemType.GetItemType(CriteriaType.Id, prop.DataSource);
								sbOut.Append("<xsl:if test=\"not(" + escapedXpathToItem + "/@discover_only='1' or " + escapedXpathToItem + "/Item/@discover_only='1')\">\n");
								sbOut.Append("  <xsl:attribute name=\"link\">\n");
								sbOut.Append("    <xsl:if test=\"not(" + escapedXpathToItem + "/Item) and " + escapedXpathToItem + "!=''\">\n");
								sbOut.Append("      <xsl:text>'</xsl:text>\n");
								sbOut.Append("      <xsl:value-of select=\"'" + typeInfo.Name + "'\"/>\n");
								sbOut.Append("      <xsl:text>','</xsl:text>\n");
								sbOut.Append("      <xsl:value-of select=\"" + escapedXpathToItem + "\"/>\n");
								sbOut.Append("      <xsl:text>'</xsl:text>\n");
								sbOut.Append("    </xsl:if>\n");
								sbOut.Append("    <xsl:if test=\"" + escapedXpathToItem + "/Item\">\n");
								sbOut.Append("      <xsl:text>'</xsl:text>\n");
								sbOut.Append("      <xsl:value-of select=\"'" + typeInfo.Name + "'\"/>\n");
								sbOut.Append("      <xsl:text>','</xsl:text>\n");
								sbOut.Append("      <xsl:value-of select=\"" + escapedXpathToItem + "/Item/@id\"/>\n");
								sbOut.Append("      <xsl:text>'</xsl:text>\n");
								sbOut.Append("    </xsl:if>\n");
								sbOut.Append("  </xsl:attribute>\n");
								sbOut.Append("</xsl:if>");
								sbOut.Append(@"<xsl:value-of select='$");
								sbOut.Append(varname);
								sbOut.Append(@"/@keyed_name'/>");
							}
							else
							{
								if (dataType == InnovatorDataType.MD5)
								{
									// MD5 values are never rendered; a fixed mask is shown
									// instead.
									sbOut.Append(@"***");
								}
								else
								{
									if ((dataType == InnovatorDataType.ColorList) ||
										(dataType == InnovatorDataType.Color))
									{
										// Color values are both shown as text and used as the
										// cell's background color.
										sbOut.Append(@"<xsl:attribute name='bgColor'><xsl:value-of select='$");
										sbOut.Append(varname);
										sbOut.Append(@"'/></xsl:attribute>");
										sbOut.Append(@"<xsl:value-of select='$");
										sbOut.Append(varname);
										sbOut.Append(@"'/>");
									}
									else
									{
										sbOut.Append(@"<xsl:value-of select='$");
										sbOut.Append(varname);
										sbOut.Append(@"'/>");
									}
								}
							}
						}
					}
				}
				else
				{
					// Non-default datatypes always render the raw value.
					sbOut.Append(@"<xsl:value-of select='$");
					sbOut.Append(varname);
					sbOut.Append(@"'/>");
				}

				if (multiNodeWrapped)
				{
					sbOut.Append(@"</xsl:otherwise></xsl:choose>");
				}

				sbOut.Append("</prop>");
			}
			// Closes the one row still open, whether top-level or nested.
			sbOut.Append("</Item>");

			//
			// Close nested XSLT rows
			//
			for (int i = 0; i < createdRows; i++)
			{
				// One closing tag per nested-row loop opened in the column pass.
				sbOut.Append(@"</xsl:for-each>");
			}

			// Closes the root Item loop, the TableContent template, the stylesheet and the xslt
			// wrapper.
			sbOut.Append(@"</xsl:for-each></xsl:template></xsl:stylesheet></xslt>");

			//
			// Merge in special columns which are used in editor processing.
			//
			sbOut.Append("<columns>");
			// One <column> per Grid Column in index order. When props[i] is null (non-default
			// datatype or unresolved property), only the xpath is written.
			for (int i = 0; i < length; i++)
			{
				PropertyInfo prop = props[i];

				sbOut.Append("<column xpath='");
				sbOut.Append(BaseXml.EscapeXml(xpaths[i]));
				sbOut.Append("' ");
				if (prop != null)
				{
					InnovatorDataType dataType = prop.DataType;
					// data_type is left out when the type is the enum's default value.
					if (dataType != default(InnovatorDataType))
					{
						sbOut.Append("data_type='");
						sbOut.Append(DataTypesConverter.InnDataTypesToString(dataType));
						sbOut.Append("' ");
					}
					string dataSource = prop.DataSource;
					if (!string.IsNullOrEmpty(dataSource))
					{
						sbOut.Append("data_source='");
						sbOut.Append(dataSource);
						sbOut.Append("' ");

						if ((dataType == InnovatorDataType.Item))
						{
							// Add source item type name to simplify type matching
							ItemTypeInfo dataSourceInfo = _cacheItemType.TryGetItemType(CriteriaType.Id, dataSource);
							if (dataSourceInfo != null)
							{
								sbOut.Append("type='");
								sbOut.Append(dataSourceInfo.Name);
								sbOut.Append("' ");
							}
						}
					}
					// dataSource is reused as a scratch string for pattern, stored length, name
					// and source id.
					dataSource = prop.Pattern;
					if (!string.IsNullOrEmpty(prop.Pattern))
					{
						sbOut.Append("pattern='");
						sbOut.Append(dataSource);
						sbOut.Append("' ");
					}
					sbOut.Append("is_required='");

					// Optimization: holds 0/1 : NotNull(0/1). We can use only one property name for this.
					if (prop.IsRequired)
					{
						sbOut.Append('1');
					}
					else
					{
						sbOut.Append('0');
					}
					sbOut.Append("' ");

					// stored_length is written only when the property has one.
					int? colLength = prop.StoredLength;
					if (colLength != null)
					{
						colLength = prop.StoredLength;
						dataSource = colLength.Value.ToString(CultureInfo.InvariantCulture);
						sbOut.Append("stored_length='");
						sbOut.Append(dataSource);
						sbOut.Append("' ");
					}
					if (!string.IsNullOrEmpty(prop.DefaultValue))
					{
						sbOut.Append("default_value='");
						sbOut.Append(BaseXml.EscapeXml(prop.DefaultValue));
						sbOut.Append("' ");
					}
					dataSource = prop.Name;
					if (!string.IsNullOrEmpty(dataSource))
					{
						sbOut.Append("name='");
						sbOut.Append(BaseXml.EscapeXml(dataSource));
						sbOut.Append("' ");
					}
					dataSource = prop.SourceId;
					if (!string.IsNullOrEmpty(dataSource))
					{
						// The source item type's name is added only when it is found in the cache.
						ItemTypeInfo sourceItemTypeInfo = _cacheItemType.TryGetItemType(CriteriaType.Id, dataSource);
						if (sourceItemTypeInfo != null)
						{
							sbOut.Append("source_it_name='");
							sbOut.Append(BaseXml.EscapeXml(sourceItemTypeInfo.Name));
							sbOut.Append("' ");
						}
					}
				}
				sbOut.Append("/>");
			}
			sbOut.Append("</columns>");

			sbOut.Append("<lists>");
			// Holds whatever AppendListValues added for list-typed columns; empty otherwise.
			sbOut.Append(sbExtraColumnInfo);
			sbOut.Append("</lists>");
			// The returned element receives the answer, and its owner document is the target of
			// the import below.
			XmlElement outRoot = Soap.MakeBordersImplementation(outDom);

			// The builder holds several sibling top-level elements, so it is wrapped in <outer> to
			// parse as one document. DTDs are prohibited and the resolver is cleared for this
			// parse.
			XmlDocument outgoingDom = new XmlDocument()
			{
				XmlResolver = null,
				PreserveWhitespace = outRoot.OwnerDocument.PreserveWhitespace
			};

			using (var sr = new StringReader("<outer>" + sbOut.ToString() + "</outer>")) 
			using (var xtr = new XmlTextReader(sr) { DtdProcessing = DtdProcessing.Prohibit }) 
			{
				outgoingDom.Load(xtr);
			}

			// RemoveAll drops any children and attributes already on the body element before the
			// new content is added.
			outRoot.RemoveAll();

			foreach (XmlNode childNode in outgoingDom.DocumentElement.ChildNodes)
			{
				// Nodes are deep-imported from the temporary document, since nodes cannot be
				// appended across documents directly.
				outRoot.AppendChild(outRoot.OwnerDocument.ImportNode(childNode, true));
			}
		}
	}
}
