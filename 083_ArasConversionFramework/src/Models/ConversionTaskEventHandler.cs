/*
 * Represents one handler relationship of a conversion task, pointing at a server method that runs
 * for a single event type. On each call Execute decides whether to start the handler, reject it
 * because the rule's cutoff has passed, wait out the retry delay, finish a pending OnConvert from
 * its stored callback, or time it out. Otherwise it invokes the method on the task's AML, with the
 * task's dependency items optionally locked, and copies user data and dependencies back from the
 * returned item. It reports outcomes by return value or by exception, and ConversionTask turns
 * these into task and handler statuses and error records.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using Aras.ConversionFramework.Exceptions;
using Aras.ConversionFramework.Models.DAL;
using Aras.I18NUtils;
using Aras.IOM;

namespace Aras.ConversionFramework.Models
{
    /// <summary>
    /// Status, attempt count and times are stored as text on the relationship item and are saved by
    /// ConversionTask with an update apply.
    /// </summary>
    public class ConversionTaskEventHandler : RelationshipItemContext<ConversionTask, Method>
    {

        /// <summary>
        /// Enum.Parse throws if event_type is missing or does not name a member.
        /// </summary>
        public ConversionTaskEventType EventType { get => (ConversionTaskEventType)Enum.Parse(typeof(ConversionTaskEventType), Item.getProperty("event_type")); set => Item.setProperty("event_type", value.ToString()); }

        /// <summary>
        /// ConversionTask runs only NotStarted, Failed or InProgress handlers, so a Succeeded
        /// handler is never run again.
        /// </summary>
        internal ConversionTaskHandlerStatusType Status { get => (ConversionTaskHandlerStatusType)Enum.Parse(typeof(ConversionTaskHandlerStatusType), Item.getProperty("status")); set => Item.setProperty("status", value.ToString()); }

        public string UserData { get => Item.getProperty("user_data", String.Empty); set => Item.setProperty("user_data", value); }

        /// <summary>
        /// Set only on the first attempt, so the cutoff is measured from the very first start
        /// across all retries.
        /// </summary>
        internal DateTime StartedOn
        {
            get
            {
                var sessionContext = Innovator.getI18NSessionContext();
                var localTime = Item.getProperty("started_on", string.Empty);
                return DateTimeConverter
                    .ParseFromLocal(sessionContext.GetTimeZone(), localTime)
                    .ToLocalTime();
            }
            set
            {
                var localDateTime = DateTimeConverter.ToLocalString(Innovator.getI18NSessionContext().GetTimeZone(), value.ToUniversalTime());
                Item.setProperty("started_on", localDateTime);
            }
        }

        /// <summary>
        /// Both the retry delay and the OnConvert timeout are counted from this value.
        /// </summary>
        internal DateTime FinishedOn
        {
            get
            {
                var sessionContext = Innovator.getI18NSessionContext();
                var localTime = Item.getProperty("finished_on", string.Empty);
                return DateTimeConverter
                    .ParseFromLocal(sessionContext.GetTimeZone(), localTime)
                    .ToLocalTime();
            }
            set
            {
                var localDateTime = DateTimeConverter.ToLocalString(Innovator.getI18NSessionContext().GetTimeZone(), value.ToUniversalTime());
                Item.setProperty("finished_on", localDateTime);
            }
        }

        /// <summary>
        /// int.Parse throws if execution_attempt is empty, so the item must carry a number; zero
        /// means the handler has never run.
        /// </summary>
        internal int ExecutionAttempts { get => int.Parse(Item.getProperty("execution_attempt", string.Empty), CultureInfo.InvariantCulture); set => Item.setProperty("execution_attempt", value.ToString(CultureInfo.InvariantCulture)); }

        /// <summary>
        /// Only "0" or "1" is accepted; any other text, including a missing value, throws
        /// InvalidOperationException when Execute reads it.
        /// </summary>
        internal bool LockDependencies
        {
            get
            {
                return Item.getProperty("lock_dependencies", string.Empty) switch
                {
                    "0" => false,
                    "1" => true,
                    _ => throw new InvalidOperationException("lock_dependencies"),
                };
            }

            set => Item.setProperty("lock_dependencies", value ? "1" : "0");
        }

        /// <summary>
        /// Creates and applies a separate ConversionTaskHandlerError item right away, linked to
        /// this handler through source_id and tagged with the current attempt count; its times go
        /// through the same time-zone conversion as the handler's own.
        /// </summary>
        internal void AddHandlerError(string message, DateTime startedOn, DateTime finishedOn)
        {
            var sessionContext = Innovator.getI18NSessionContext();
            var errorItem = Item.newItem("ConversionTaskHandlerError", "add");
            errorItem.setProperty("error_message", message);
            errorItem.setProperty("attempt_number", this.ExecutionAttempts.ToString(CultureInfo.InvariantCulture));
            errorItem.setProperty("source_id", Item.getID());
            errorItem.setProperty("started_on", DateTimeConverter.ToLocalString(sessionContext.GetTimeZone(), startedOn.ToUniversalTime()));
            errorItem.setProperty("finished_on", DateTimeConverter.ToLocalString(sessionContext.GetTimeZone(), finishedOn.ToUniversalTime()));
            errorItem.apply();
        }

        /// <summary>
        /// Returns true when the handler is done and the next one may run, and false to stop the
        /// run without error. The early branches are tried in order: a handler with no attempts
        /// always starts, an expired cutoff wins over the delay, and the delay wins over OnConvert
        /// handling. Example with Cutoff 24 and Delay 10: a handler started 25 hours ago is
        /// discarded even if it failed 3 minutes ago, while one started 2 hours ago that failed 3
        /// minutes ago is delayed.
        /// </summary>
        internal bool Execute(ConversionTask task)
        {
            var recordFinish = true;
            try
            {
                if (ExecutionAttempts == 0)
                {
                    StartedOn = DateTime.Now;
                }
                else if (StartedOn.AddHours(task.Rule.Cutoff) < DateTime.Now && EventType != ConversionTaskEventType.OnTaskDiscarding)
                {
                    throw new CutoffExpiredException("Conversion Task Event Handler wasn't completed successfully in specified cutoff.");
                }
                else if (Status == ConversionTaskHandlerStatusType.Failed && FinishedOn.AddMinutes(task.Rule.Delay) > DateTime.Now)
                {
                    // FinishedOn is left as it is, so the delay keeps counting from the failed
                    // attempt.
                    recordFinish = false;
                    throw new DelayNotReachedException("Conversion Task Event Handler should be delayed.");
                }
                else if (EventType == ConversionTaskEventType.OnConvert && Status == ConversionTaskHandlerStatusType.InProgress)
                {
                    // OnConvertCompleted sets the callback just before it reruns Process; the
                    // callback is cleared whether it succeeds or throws, so it runs at most once.
                    if (OnConversionTaskEventCompleted != null)
                    {
                        try
                        {
                            OnConversionTaskEventCompleted();
                        }
                        catch (Exception ex)
                        {
                            throw new EventCallbackErrorException("See inner exception for details:", ex);
                        }
                        finally
                        {
                            OnConversionTaskEventCompleted = null;
                        }

                        Status = ConversionTaskHandlerStatusType.Succeeded;

                        return true;
                    }
                    else if (FinishedOn.AddMinutes(task.Rule.Timeout) > DateTime.Now)
                    {
                        recordFinish = false;
                        return false;
                    }
                    else
                    {
                        throw new TimeoutExpiredException("OnConvert handler wasn't completed in specified timeout.");
                    }
                }

                // The handler is marked InProgress and the attempt is counted before the method is
                // invoked, so an exception still leaves the attempt counted once
                // ExecuteEventHandlers saves the handler.
                Status = ConversionTaskHandlerStatusType.InProgress;
                ExecutionAttempts++;

                Item taskItem;
                if (LockDependencies)
                {
                    // Each dependency becomes a bare item of its type carrying its id, and they
                    // are all locked together only while the method runs.
                    using (new ItemContextGroupLock<Dependency>(task.ConversionTaskDependencies.Select(dependency => new Dependency(Innovator.newItem(dependency.DependencyType), dependency.DependencyID))))
                    {
                        taskItem = InvokeMethod(task.Item);
                    }
                }
                else
                {
                    taskItem = InvokeMethod(task.Item);
                }

                // The returned AML is read as a task so that its user data, dependencies and
                // handlers can be taken back.
                var result = new ConversionTask { Item = taskItem };
                task.UserData = result.UserData;
                MergeConversionTaskDependencies(task.ConversionTaskDependencies, result.ConversionTaskDependencies);
                task.ConversionTaskDependencies.Unbind();

                // Single throws unless the returned task holds exactly one handler with this id,
                // so the method's reply must include its handler relationships.
                var taskUpdatedInfo = result.ConversionTaskEventHandlers.Where(handler => handler.ID == ID).Single();
                UserData = taskUpdatedInfo.UserData;

                // OnConvert stays InProgress and returns false, pausing the run until
                // OnConvertCompleted supplies the result.
                if (EventType == ConversionTaskEventType.OnConvert)
                {
                    Status = ConversionTaskHandlerStatusType.InProgress;
                    return false;
                }
                Status = ConversionTaskHandlerStatusType.Succeeded;

                return true;
            }
            finally
            {
                // Runs on success and failure, but not on delay or while waiting, so FinishedOn
                // marks the latest attempt.
                if (recordFinish)
                {
                    FinishedOn = DateTime.Now;
                }
            }
        }

        /// <summary>
        /// Makes taskDeps match eventDeps by id. A dependency found only in eventDeps is added
        /// after its action attribute is dropped, one found in both is kept as it is, and one found
        /// only in taskDeps is removed. Example: task {A, B} and returned {B, C} give A removed, B
        /// kept and C added.
        /// </summary>
        private void MergeConversionTaskDependencies(RelationshipItemList<ConversionTaskDependency, ConversionTask, NoRelated> taskDeps, RelationshipItemList<ConversionTaskDependency, ConversionTask, NoRelated> eventDeps)
        {
            var eventDepsIds = taskDeps.ToDictionary(p => p.ID, z => z);

            foreach (var dependency in eventDeps)
            {
                if (!eventDepsIds.Remove(dependency.ID))
                {
                    dependency.Item.removeAttribute("action");
                    taskDeps.Add(dependency);
                }
            }

            foreach (var removedDependency in eventDepsIds.Values)
            {
                taskDeps.Remove(removedDependency);
            }
        }

        /// <summary>
        /// An error reply becomes ItemErrorException through AssertItem. It is rethrown as
        /// DiscardConversionTaskException when the fault names that type, and otherwise rethrown
        /// unchanged.
        /// </summary>
        private Item InvokeMethod(Item taskItem)
        {
            try
            {
                var item = RelatedID.InvokeMethod(taskItem);
                AssertItem(item);
                return item;
            }
            catch (ItemErrorException ex)
            {
                ThrowExceptionIfTaskDiscarded(ex);
                throw;
            }
        }

        /// <summary>
        /// One-shot callback set by ConversionTask.OnConvertCompleted and consumed by Execute.
        /// </summary>
        internal Action OnConversionTaskEventCompleted { get; set; }

        /// <summary>
        /// Looks for the exception node in the SOAP fault detail of the error AML. If its type
        /// attribute names DiscardConversionTaskException, compared without regard to case, it
        /// throws that exception with the fault's message and the original error as the inner
        /// exception; otherwise it returns and the caller rethrows.
        /// </summary>
        internal static void ThrowExceptionIfTaskDiscarded(ItemErrorException exception)
        {
            // replacing with more accurate exception
            var dom = exception.Error.dom;
            var namespaceManager = new XmlNamespaceManager(dom.NameTable);
            namespaceManager.AddNamespace("SOAP-ENV", "http://schemas.xmlsoap.org/soap/envelope/");
            namespaceManager.PushScope();
            namespaceManager.AddNamespace("af", "http://www.aras.com/InnovatorFault");
            var exceptionNode = dom.SelectSingleNode("//SOAP-ENV:Envelope/SOAP-ENV:Body/SOAP-ENV:Fault/detail/af:exception", namespaceManager);
            if (exceptionNode != null && typeof(DiscardConversionTaskException).FullName.Equals(exceptionNode.Attributes["type"]?.Value, StringComparison.OrdinalIgnoreCase))
            {
                throw new DiscardConversionTaskException(exceptionNode.Attributes["message"]?.Value, exception);
            }
        }
    }
}
