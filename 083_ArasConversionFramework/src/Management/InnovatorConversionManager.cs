namespace Aras.ConversionFramework.Management
{
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.Linq;
	using System.Security;
	using System.Xml;
	using Aras.ConversionFramework.Exceptions;
	using Aras.ConversionFramework.Models;
	using Aras.ConversionFramework.Models.DAL;
	using Aras.IOM;

	/// <summary>
	/// Base class to manage interaction between conversion manager and Innovator instance
	/// </summary>
	public class InnovatorConversionManager
	{
		private readonly Innovator _innovator;

		/// <summary>
		/// Initializes a new instance of the <see cref="InnovatorConversionManager" /> class.
		/// </summary>
		/// <param name="serverConnection">The server connection.</param>
		public InnovatorConversionManager(IServerConnection serverConnection)
		{
			// One Innovator per manager, built over the given connection and used for every query
			// and save.
			this._innovator = new Innovator(serverConnection);
		}

		/// <summary>
		/// Processes the request.
		/// </summary>
		/// <param name="fileId">The processing file ID.</param>
		/// <param name="eventArg">The event argument.</param>
		/// <exception cref="System.ArgumentNullException">eventArg</exception>
		public void ProcessRequest(string fileId, XmlDocument eventArg)
		{
			// eventArg is always required; fileId is checked only on the non-task path.
			if (eventArg == null)
			{
				throw new ArgumentNullException(nameof(eventArg));
			}

			var eventData = this._innovator.newItem();
			// The payload's item type decides the path: a ConversionTask payload is queued
			// directly, anything else is treated as a file event.
			eventData.loadAML(eventArg.OuterXml);

			// the item is a ConversionTask
			if (eventData.getType() == "ConversionTask")
			{
				// Status is forced to NotStarted whatever the payload holds.
				ConversionTask ctask = new ConversionTask { Item = eventData, Status = ConversionTaskStatusType.NotStarted };
				if (string.IsNullOrEmpty(ctask.FileID))
				{
					throw new InvalidOperationException("The file ID property cannot be null.");
				}

				if (string.IsNullOrEmpty(ctask.FileType))
				{
					throw new InvalidOperationException("The file type property cannot be null.");
				}

				var ruleId = eventData.getProperty("rule_id");
				if (string.IsNullOrEmpty(ruleId))
				{
					throw new InvalidOperationException("The rule ID property cannot be null.");
				}

				// The rule must be enabled and linked to this file type through an enabled
				// ConversionRuleFileType.
				var rule = this.GetConversionRule(ctask.FileType, ruleId);
				ctask.Rule = rule;
				// The predicate treats a handler result of "1" as approval; the task is created
				// only when ExecuteEventHandlers returns true.
				if (rule.ExecuteEventHandlers(ConversionRuleEventType.OnTaskCreating, eventData, result => result.getResult() == "1"))
				{
					// The payload item is saved as the task, so its own ID and properties are
					// kept.
					this.CreateConversionTask(ctask, rule);
				}
			}
			else
			{
				if (string.IsNullOrEmpty(fileId))
				{
					throw new ArgumentNullException(nameof(fileId));
				}

				string query = @"
				<AML>
					<Item type='File' id='{0}' action='get'>
						<Relationships>
							<Item type='Located' action='get'>
								<related_id>
									<Item type='Vault' action='get'/>
								</related_id>
							</Item>
						</Relationships>
					</Item>
				</AML>";
				// Escaping keeps quotes and angle brackets in fileId from breaking out of the id
				// attribute.
				query = string.Format(CultureInfo.InvariantCulture, query, SecurityElement.Escape(fileId));

				var filesResponse = this._innovator.applyAML(query);
				ItemContext.AssertItem(filesResponse);

				File file = new File { Item = filesResponse };
				// An empty file type cannot match any ConversionRuleFileType, so no task is
				// created.
				if (string.IsNullOrEmpty(file.FileType))
				{
					// Just exit because it doesn't have necessary conversion rules
					return;
				}

				// NOTE: Caveat - If any of the event handlers in any of the rules
				// throws an exception, and it's called in context of SCAM event - after approval,
				// the canonical behavior of the ArtTcr, which is to rollback the whole transaction,
				// will be broken and the approval scam event process will continue without any ability
				// to handle this error. So keep event handlers safe or think about a safety wrap for
				// method execution or use a separate server event to handle conversion rules execution
				// in a more safe way.
				var rules = this.GetConversionRule(file.FileType);
				// Rules are judged independently; one file can produce a task per approving rule.
				foreach (var rule in rules)
				{
					bool shouldCreateTask = rule.ExecuteEventHandlers(
						ConversionRuleEventType.OnTaskCreating, eventData, result => result.getResult() == "1");

					// NOTE: Continue operation even if should create task returns false
					if (shouldCreateTask)
					{
						this.CreateConversionTask(file.ID, file.FileType, rule);
					}
				}
			}
		}

		/// <summary>
		/// Iterator method: the query runs only when the result is enumerated, and again on every
		/// enumeration.
		/// </summary>
		private IEnumerable<ConversionRule> GetConversionRule(string fileTypeId)
		{
			// Enabled rules with an enabled link to the file type, loaded with their event
			// handlers and event templates.
			string conversionRuleQuery = @"
			<AML>
				<Item type='ConversionRule' action='get' select='converter_type'>
					<Relationships>
						<Item type='ConversionRuleFileType' action='get' select='related_id'>
							<related_id>{0}</related_id>
							<enabled>1</enabled>
						</Item>
						<Item type='ConversionRuleEventHandler' action='get'>
						</Item>
						<Item type='ConversionRuleEventTemplate' action='get'>
						</Item>
					</Relationships>
					<enabled>1</enabled>
				</Item>
			</AML>";

			conversionRuleQuery = string.Format(CultureInfo.InvariantCulture, conversionRuleQuery, SecurityElement.Escape(fileTypeId));
			var innovatorResult = this._innovator.applyAML(conversionRuleQuery);
			for (var ruleIndex = 0; ruleIndex < innovatorResult.getItemCount(); ruleIndex++)
			{
				yield return new ConversionRule { Item = innovatorResult.getItemByIndex(ruleIndex) };
			}
		}

		private ConversionRule GetConversionRule(string fileTypeId, string ruleId)
		{
			string conversionRuleQuery = @"
			<AML>
				<Item type='ConversionRule' action='get' id='{0}' select='converter_type'>
					<Relationships>
						<Item type='ConversionRuleFileType' action='get' select='related_id'>
							<related_id>{1}</related_id>
							<enabled>1</enabled>
						</Item>
						<Item type='ConversionRuleEventHandler' action='get'>
						</Item>
						<Item type='ConversionRuleEventTemplate' action='get'>
						</Item>
					</Relationships>
					<enabled>1</enabled>
				</Item>
			</AML>";

			// Placeholder order: {0} is the rule ID, {1} the file type.
			conversionRuleQuery = string.Format(CultureInfo.InvariantCulture, conversionRuleQuery, SecurityElement.Escape(ruleId), SecurityElement.Escape(fileTypeId));
			var innovatorResult = this._innovator.applyAML(conversionRuleQuery);
			// Any error response, from the server or from this query, becomes ItemErrorException.
			if (innovatorResult.isError())
			{
				throw new ItemErrorException(innovatorResult.getErrorString());
			}

			// Only the first returned item is used.
			return new ConversionRule { Item = innovatorResult.getItemByIndex(0) };
		}

		/// <summary>
		/// Creates the conversion task.
		/// </summary>
		/// <param name="rule">The conversion rule.</param>
		/// <param name="initTask">The init task handler to initialize a conversion task before it will be saved.</param>
		/// <returns>the ID of the created task.</returns>
		public string CreateConversionTask(ConversionRule rule, Action<ConversionTask> initTask)
		{
			if (rule == null)
			{
				throw new ItemErrorException("Conversion rule must be specified.");
			}

			// Format "N" gives 32 hex digits without hyphens, upper-cased here, so the ID is known
			// before the task is saved.
			string taskId = Guid.NewGuid().ToString("N", CultureInfo.InvariantCulture).ToUpper(CultureInfo.InvariantCulture);
			ConversionTask ctask = new ConversionTask
			{
				Item = this._innovator.newItem(Constants.ConversionTask),
				Rule = rule,
				Status = ConversionTaskStatusType.NotStarted,
				ID = taskId
			};

			this.InitializeConversionTask(ctask, rule, initTask);
			return ctask.ID;
		}

		internal void CreateConversionTask(ConversionTask ctask, ConversionRule rule)
		{
			this.InitializeConversionTask(ctask, rule);
		}

		internal void CreateConversionTask(string fileId, string fileType, ConversionRule rule)
		{
			ConversionTask ctask = new ConversionTask
			{
				Item = this._innovator.newItem(Constants.ConversionTask),
				Rule = rule,
				FileID = fileId,
				FileType = fileType,
				Status = ConversionTaskStatusType.NotStarted,
			};

			this.InitializeConversionTask(ctask, rule);
		}

		private void InitializeConversionTask(ConversionTask ctask, ConversionRule rule, Action<ConversionTask> initTask = null)
		{
			// Starts at 0, so with no applied templates the default handler gets sort order 128.
			int lastSortOrder = 0;
			foreach (var eventTemplate in rule.ConversionRuleEventTemplates)
			{
				// This section will prevent apply of incorrect template which are applyed by error
				if (eventTemplate.EventType == ConversionTaskEventType.OnConvert)
				{
					// Only the first OnConvert template applies; later ones are skipped. Handlers
					// already on a payload task count too.
					if (ctask.ConversionTaskEventHandlers.Any(handler => handler.EventType == ConversionTaskEventType.OnConvert))
					{
						continue;
					}
				}

				ConversionTaskEventHandler handlerToApply = new ConversionTaskEventHandler
				{
					Item = this._innovator.newItem(Constants.ConversionTaskEventHandler, "add"),
					Status = ConversionTaskHandlerStatusType.NotStarted,
					EventType = eventTemplate.EventType,
					LockDependencies = eventTemplate.LockDependencies,
					RelatedID = eventTemplate.RelatedID,
					SortOrder = eventTemplate.SortOrder,
					ExecutionAttempts = 0
				};

				// Only applied templates raise this; skipped OnConvert templates and handlers
				// already on the task do not.
				if (eventTemplate.SortOrder > lastSortOrder)
				{
					lastSortOrder = eventTemplate.SortOrder;
				}

				ctask.ConversionTaskEventHandlers.Add(handlerToApply);
			}

			if (ctask.ConversionTaskEventHandlers.All(handler => handler.EventType != ConversionTaskEventType.OnConvert))
			{
				// NOTE: Conversion task handler does not exist - create a default one
				var method = new Method { Item = this._innovator.newItem("Method", "get"), ID = "9F6ABD00E4AC4A62A0ACE212EC152B68" };
				method = method.Apply<Method>("get");

				var defaultHandlerToApply = new ConversionTaskEventHandler
				{
					Item = this._innovator.newItem(Constants.ConversionTaskEventHandler, "add"),
					Status = ConversionTaskHandlerStatusType.NotStarted,
					EventType = ConversionTaskEventType.OnConvert,
					LockDependencies = false,
					ExecutionAttempts = 0,
					RelatedID = method,
					SortOrder = lastSortOrder + 128
				};

				ctask.ConversionTaskEventHandlers.Add(defaultHandlerToApply);
			}

			// Runs after the handlers are attached and before the save, so it can change the task
			// or its handlers.
			initTask?.Invoke(ctask);
			// The task and its handler relationships are saved in a single add.
			ctask.Apply("add");
		}
	}
}
