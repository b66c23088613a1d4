using System;
using System.Collections.Generic;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using System.Globalization;

namespace Aras.Server.InBasket.GetAssignedTasksInternal;

internal sealed class SelectActiveProjectsPropsHandler(IDatabase db)
	: IActionHandler<SelectActiveProjectsProps, Dictionary<string, Array>>
{
	/// <summary>
	/// Gets the properties of active projects and stores them in a dictionary.
	/// </summary>
	/// <param name="action"> Action from the Mediator. </param>
	/// <returns> properties of active projects. </returns>
	public Dictionary<string, Array> Invoke(SelectActiveProjectsProps action)
	{
		var scope = db.InnDatabase;
		var sql = " SELECT keyed_name, id, wbs_id, project_number " +
					" FROM " + scope.GetTableName("Project") +
					" WHERE state=@str_Active AND project_number IS NOT NULL";
		var parms = new InnovatorDBCommandParameterCollection();
		// State is bound as a parameter, not spliced into the SQL text.
		parms.Add("@str_Active", InnovatorDataType.String, "Active");
		var selectedProjects = scope.ExecuteSelectCommand(sql, parms);
		int rowCount = 0;
		string key;

		Dictionary<string, Array> activeProjectProperties = [];

		while (!selectedProjects.Eof)
		{
			// Read as text, so the key is the project number as stored; 42 gives "42".
			key = ((IInnovatorDataSet)selectedProjects).GetValue<string>("project_number");
			if (!string.IsNullOrEmpty(key))
			{
				// A repeated project number keeps the last row read.
				activeProjectProperties[key] = selectedProjects.Fields;
			}

			rowCount++;
			selectedProjects.MoveNext();
		}

		// Empty when no project is active.
		return activeProjectProperties;
	}
}
