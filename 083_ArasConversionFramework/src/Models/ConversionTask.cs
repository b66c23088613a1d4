/*
 * Drives one conversion task item through its event handlers and records the outcome on the server
 * item. Process locks the item, marks it InProgress, and runs the handler stages
 * OnStartTaskProcessing, OnBeforeConvert, OnConvert and OnAfterConvert in turn. It stops at the
 * first stage that returns false, then saves and unlocks. An OnConvert handler that starts a
 * conversion leaves the task InProgress; OnConvertCompleted later receives the produced files,
 * stores them as a callback on that handler and calls Process again so the remaining stages run.
 * The private delay flag is set inside ExecuteEventHandlers and read by Process, so a postponed
 * run writes nothing back.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using Aras.ConversionFramework.Converter;
using Aras.ConversionFramework.Exceptions;
using Aras.ConversionFramework.Models.DAL;
using Aras.I18NUtils;
using Aras.IOM;
using Microsoft.Extensions.Logging;

namespace Aras.ConversionFramework.Models
{
    /// <summary>
    /// Properties read and write the wrapped Item directly, so every value lives in the item's AML
    /// and reaches the server only when Apply is called.
    /// </summary>
    [Serializable]
    public class ConversionTask : ItemContext, IConversionTask
    {
        /// <summary>
        /// Null when built with the parameterless constructor, which is why every log call uses the
        /// null-conditional operator.
        /// </summary>
        [NonSerialized]
        private readonly ILogger _logger;

        /// <summary>
        /// Reset at the start of each Process run and set when a failed handler's retry delay has
        /// not yet passed; both Process and ExecuteEventHandlers check it before saving anything.
        /// </summary>
        [NonSerialized]
        private bool _doDelayTask;

        [NonSerialized]
        private RelationshipItemList<ConversionTaskEventHandler, ConversionTask, Method> _conversionTaskEventHandlers;

        public ConversionTask()
        {
            InitializeRelationships();
        }

        public ConversionTask(ILogger logger) : this()
        {
            _logger = logger;
        }

        /// <summary>
        /// Builds the three relationship lists, each tied to this task and named by the
        /// relationship item type it holds; both constructors run it.
        /// </summary>
        private void InitializeRelationships()
        {
            ConversionTaskEventHandlers = new RelationshipItemList<ConversionTaskEventHandler, ConversionTask, Method>(this, "ConversionTaskEventHandler");
            ConversionTaskDependencies = new RelationshipItemList<ConversionTaskDependency, ConversionTask, NoRelated>(this, "ConversionTaskDependency");
            ConversionTaskResults = new RelationshipItemList<ConversionTaskResult, ConversionTask, NoRelated>(this, "ConversionTaskResult");
        }

        /// <summary>
        /// The getter builds a new wrapper around the rule_id property item on every read; the
        /// setter rejects null, so the rule cannot be cleared through it.
        /// </summary>
        [Required]
        public ConversionRule Rule
        {
            get => new ConversionRule { Item = Item.getPropertyItem("rule_id") };
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException(nameof(value));
                }

                Item.setPropertyItem("rule_id", value.Item);
            }
        }

        /// <summary>
        /// Execute copies the value returned by each handler's method back onto the task, so
        /// handlers can pass data along through this property.
        /// </summary>
        public string UserData
        {
            get => Item.getProperty("user_data", string.Empty);
            set => Item.setProperty("user_data", value);
        }

        public string FileID
        {
            get => Item.getProperty("file_id", string.Empty);
            set => Item.setProperty("file_id", value);
        }

        public string FileType
        {
            get => Item.getProperty("file_type", string.Empty);
            set => Item.setProperty("file_type", value);
        }

        /// <summary>
        /// Stored as text in the session's time zone: the setter converts to UTC and formats it for
        /// that zone, and the getter parses it back and returns machine-local time.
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
        /// Same time-zone round trip as StartedOn; Process sets it on every run that saves, not
        /// only when the task ends.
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
        /// Stored as the enum member name; Enum.Parse throws if the property is missing or holds
        /// any other text, so the item must already carry a status when Process reads it.
        /// </summary>
        internal ConversionTaskStatusType Status { get => (ConversionTaskStatusType)Enum.Parse(typeof(ConversionTaskStatusType), Item.getProperty("status")); set => Item.setProperty("status", value.ToString()); }

        /// <summary>
        /// An empty value also sets the is_null attribute so the property is sent as null rather
        /// than as an empty string; a non-empty value removes that attribute.
        /// </summary>
        internal string Error
        {
            get => Item.getProperty("error", string.Empty);
            set
            {
                Item.setProperty("error", value);
                if (string.IsNullOrEmpty(value))
                {
                    Item.setPropertyAttribute("error", "is_null", "1");
                }
                else
                {
                    Item.removePropertyAttribute("error", "is_null");
                }
            }
        }

        /// <summary>
        /// OnConvertCompleted finds the OnConvert handler in this list and stores its callback
        /// there before calling Process.
        /// </summary>
        public RelationshipItemList<ConversionTaskEventHandler, ConversionTask, Method> ConversionTaskEventHandlers { get => _conversionTaskEventHandlers; private set => _conversionTaskEventHandlers = value; }

        internal RelationshipItemList<ConversionTaskDependency, ConversionTask, NoRelated> ConversionTaskDependencies { get; private set; }

        internal RelationshipItemList<ConversionTaskResult, ConversionTask, NoRelated> ConversionTaskResults { get; private set; }

        /// <summary>
        /// Locks first and unlocks in the outer finally on every path, including exceptions.
        /// StartedOn is set only while the task is NotStarted, so reruns after a delay or an
        /// OnConvert wait keep the original start time.
        /// </summary>
        internal void Process()
        {
            Apply("lock");
            _doDelayTask = false;
            try
            {
                if (Status == ConversionTaskStatusType.NotStarted)
                {
                    StartedOn = DateTime.Now;
                }

                Status = ConversionTaskStatusType.InProgress;
                // Clears any error left from an earlier failed run; this also marks the property
                // as null.
                Error = string.Empty;
                _logger?.LogInformation("Conversion Task(ID:{TaskId}) Status changed to {TaskStatus}", ID, Status);
                try
                {
                    // A stage returns false when a handler fails, is discarded, is delayed or is
                    // an OnConvert waiting for its result; the task then keeps the status that
                    // handler set, or InProgress.
                    if (!ExecuteEventHandlers(ConversionTaskEventType.OnStartTaskProcessing))
                    {
                        return;
                    }

                    if (!ExecuteEventHandlers(ConversionTaskEventType.OnBeforeConvert))
                    {
                        return;
                    }

                    if (!ExecuteEventHandlers(ConversionTaskEventType.OnConvert))
                    {
                        return;
                    }

                    if (!ExecuteEventHandlers(ConversionTaskEventType.OnAfterConvert))
                    {
                        return;
                    }

                    // Reached only when all four stages report true.
                    Status = ConversionTaskStatusType.Succeeded;
                    _logger?.LogInformation("Conversion Task(ID:{TaskId}) Status changed to {TaskStatus}", ID, Status);
                }
                finally
                {
                    // Only HandleEventException sets Discarded, on a cutoff expiry or a discard
                    // request; the OnTaskDiscarding handlers then run and their result is ignored.
                    if (Status == ConversionTaskStatusType.Discarded)
                    {
                        ExecuteEventHandlers(ConversionTaskEventType.OnTaskDiscarding);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception that ExecuteEventHandlers does not catch marks the task Failed
                // with the full exception text and is logged. It is rethrown only after the
                // finally below has saved and unlocked the item.
                Status = ConversionTaskStatusType.Failed;
                Error = ex.ToString();
                _logger?.LogError("Conversion Task(ID:{TaskId}) failed due to an unexpected exception : {Error}", ID, Error);
                throw;
            }
            finally
            {
                // On a delay neither the finish time nor the status is written, so the stored task
                // looks untouched until the next run; the unlock still happens.
                if (!_doDelayTask)
                {
                    FinishedOn = DateTime.Now;
                    Apply("update");
                }
                Apply("unlock");
            }
        }

        /// <summary>
        /// Receives the outcome of an asynchronous conversion; a null result is logged and rejected
        /// before any lock or wait.
        /// </summary>
        public void OnConvertCompleted(ConversionResult result)
        {
            switch (result)
            {
                case null:
                    _logger?.LogError("Conversion Task(ID:{TaskId}) got 'null' as conversion result", ID);
                    throw new ArgumentNullException(nameof(result));
                default:
                    {
                        // Waits up to five checks, one second apart, for a running Process to
                        // release the lock; after the last check it carries on whether or not the
                        // item is unlocked.
                        WaitForUnlock(5, 1000);

                        // SingleOrDefault throws when more than one OnConvert handler exists.
                        var eventHandler = ConversionTaskEventHandlers.SingleOrDefault(handler => handler.EventType == ConversionTaskEventType.OnConvert);
                        // The callback turns the result into ConversionTaskResult rows, or throws
                        // when the result carries an error so that its caller records a failure.
                        Action onConverted = () =>
                        {
                            if (result.Error != null)
                            {
                                _logger?.LogError("Conversion Task(ID:{TaskId}) failed due to an error during {EventType} handler. Error: {Error}", ID, ConversionTaskEventType.OnConvert, result.Error);
                                // The message is empty and the real error travels as the inner
                                // exception; Execute wraps this in EventCallbackErrorException,
                                // which fails the task.
                                throw new Exception(string.Empty, result.Error);
                            }

                            // Sort orders step by 128, so three files get 0, 128 and 256, with
                            // gaps between them.
                            var sortOrder = 0;
                            foreach (var kind in result.Result)
                            {
                                var taskResult = new ConversionTaskResult
                                {
                                    Item = Innovator.newItem("ConversionTaskResult", "add"),
                                    FileID = kind.FileID,
                                    Kind = kind.Kind,
                                    SortOrder = sortOrder
                                };
                                sortOrder += 128;
                                ConversionTaskResults.Add(taskResult);
                            }

                            _logger?.LogError("Conversion Task(ID:{TaskId}): {EventType} handler finished", ID, ConversionTaskEventType.OnConvert);
                        };

                        // With an OnConvert handler, the callback is stored on it and Process
                        // reruns the stages. Execute finds that handler InProgress with a callback
                        // and runs the callback instead of invoking the method again, unless the
                        // rule's cutoff has already passed.
                        if (eventHandler != null)
                        {
                            eventHandler.OnConversionTaskEventCompleted = onConverted;
                            Process();
                            break;
                        }

                        // With no OnConvert handler to take it, the result is saved on the task as
                        // Process saves one: its files and Succeeded, or Failed with the error.
                        Apply("lock");
                        try
                        {
                            onConverted();
                            Status = ConversionTaskStatusType.Succeeded;
                        }
                        catch (Exception ex)
                        {
                            Status = ConversionTaskStatusType.Failed;
                            Error = ex.ToString();
                        }
                        finally
                        {
                            // Saved and unlocked whether the callback succeeded or failed; unlike
                            // Process, a failure here is recorded but not rethrown.
                            FinishedOn = DateTime.Now;
                            Apply("update");
                            Apply("unlock");
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// Checks the lock status up to tries times and sleeps interval milliseconds after each
        /// check that finds the item locked by anyone. It returns at once when the item is
        /// unlocked, and returns without error after the last check even if the item is still
        /// locked; with tries 0 it returns immediately.
        /// </summary>
        internal void WaitForUnlock(int tries, int interval)
        {
            for (var i = 0; i < tries; i++)
            {
                if (GetLockStatus() == LockStatus.LockedByUser || GetLockStatus() == LockStatus.LockedByOther)
                {
                    System.Threading.Thread.Sleep(interval);
                }
                else
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Runs the eligible handlers of one event type and returns true only if every one of them
        /// returns true; the first false result or caught exception ends the loop and returns
        /// false.
        /// </summary>
        private bool ExecuteEventHandlers(ConversionTaskEventType eventType)
        {
            // Only NotStarted, Failed or InProgress handlers run, so succeeded handlers are skipped
            // on a retry; SortOrder sets the order inside one event type.
            var handlers = ConversionTaskEventHandlers
                .Where(handler => handler.EventType == eventType && (handler.Status == ConversionTaskHandlerStatusType.NotStarted || handler.Status == ConversionTaskHandlerStatusType.Failed || handler.Status == ConversionTaskHandlerStatusType.InProgress))
                .OrderBy(handler => handler.SortOrder)
                .ToList();
            // All selected handlers are held under one group lock, which is released when the loop
            // ends or returns.
            using (new ItemContextGroupLock<ConversionTaskEventHandler>(handlers))
            {
                foreach (var handler in handlers)
                {
                    _logger?.LogInformation("Conversion Task(ID:{TaskId}): {EventType} handler starting", ID, handler.EventType);
                    // Start time for the error record that is written if this handler throws.
                    var eventStartedOn = DateTime.Now;
                    try
                    {
                        // A plain false, such as an OnConvert handler waiting for its result,
                        // stops later handlers and stages but leaves the task status unchanged.
                        if (!handler.Execute(this))
                        {
                            return false;
                        }
                    }
                    catch (DelayNotReachedException)
                    {
                        // The flag stops the run here, so nothing is saved for this handler or
                        // the task.
                        _doDelayTask = true;

                        return false;
                    }
                    catch (ItemErrorException ex)
                    {
                        // Server errors, timeouts and callback errors fail the task. The handler
                        // is left Failed, so the filter above picks it again on the next run,
                        // subject to the rule's delay.
                        HandleEventException(handler, () => ex.ToString(), ConversionTaskStatusType.Failed, true, eventStartedOn);

                        return false;
                    }
                    catch (TimeoutExpiredException ex)
                    {
                        HandleEventException(handler, () => ex.Message, ConversionTaskStatusType.Failed, true, eventStartedOn);

                        return false;
                    }
                    catch (CutoffExpiredException ex)
                    {
                        // A cutoff expiry discards the task but leaves the task's Error untouched,
                        // so the message is kept only in the handler's error record.
                        HandleEventException(handler, () => ex.Message, ConversionTaskStatusType.Discarded, false, eventStartedOn);

                        return false;
                    }
                    catch (EventCallbackErrorException ex)
                    {
                        HandleEventException(handler, () => ex.ToString(), ConversionTaskStatusType.Failed, true, eventStartedOn);

                        return false;
                    }
                    catch (DiscardConversionTaskException ex)
                    {
                        // Raised when a handler's method calls DiscardCurrentTask; this discards
                        // the task and, unlike a cutoff, also sets the task error.
                        HandleEventException(handler, () => ex.ToString(), ConversionTaskStatusType.Discarded, true, eventStartedOn);

                        return false;
                    }
                    finally
                    {
                        // The handler is saved after success, a plain false and every caught
                        // failure, so its status, attempt count and times persist between runs.
                        if (!_doDelayTask)
                        {
                            handler.Apply("update");
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Records a handler failure: it adds an error row numbered with the handler's current
        /// attempt, marks the handler Failed even when the task is Discarded, and moves the task to
        /// taskStatus with a finish time. getErrorMessage is a delegate so that each catch can
        /// choose the full exception text or only the message.
        /// </summary>
        private void HandleEventException(ConversionTaskEventHandler handler, Func<string> getErrorMessage, ConversionTaskStatusType taskStatus, bool setTaskErrorMessage, DateTime startedOn)
        {
            var errorMessage = getErrorMessage();
            handler.AddHandlerError(errorMessage, startedOn, DateTime.Now);
            handler.Status = ConversionTaskHandlerStatusType.Failed;
            if (setTaskErrorMessage)
            {
                // The task error only points to the handler; the event type name is formatted with
                // invariant culture.
                Error = string.Format(System.Globalization.CultureInfo.InvariantCulture, "'{0}' event handler failed, for more details look at the handler error field.", handler.EventType);
            }

            // Process's finally sets this again just before it saves.
            FinishedOn = DateTime.Now;
            Status = taskStatus;
            _logger?.LogError("Conversion Task(ID:{TaskId}) Status change to {TaskStatus} because {EventType} handler failed with error: {Error}", ID, Status, handler.EventType, errorMessage);
        }

        /// <summary>
        /// Adds one ConversionTaskDependency for each item in inputItem, recording that item's type
        /// and id and giving the row a fresh id of its own. It then sends the task with the skip
        /// action through Apply, which works on a copy of the AML, so the in-memory item's action
        /// is unchanged.
        /// </summary>
        public void AddDependency(Item inputItem)
        {
            if (inputItem == null)
            {
                throw new ArgumentNullException(nameof(inputItem));
            }

            for (var i = 0; i < inputItem.getItemCount(); i++)
            {
                var itemCount = inputItem.getItemByIndex(i);
                var dependency = new ConversionTaskDependency
                {
                    Item = Innovator.newItem("ConversionTaskDependency", "add"),
                    DependencyType = itemCount.getType(),
                    DependencyID = itemCount.getID(),
                    ID = Innovator.getNewID()
                };
                ConversionTaskDependencies.Add(dependency);
            }
            Apply("skip");
        }

        /// <summary>
        /// Always throws. ExecuteEventHandlers catches the exception and marks the task Discarded;
        /// when it is raised inside a server method, it comes back as a fault that
        /// ThrowExceptionIfTaskDiscarded turns into this exception again.
        /// </summary>
        public static void DiscardCurrentTask(string message)
        {
            throw new DiscardConversionTaskException(message);
        }
    }
}
