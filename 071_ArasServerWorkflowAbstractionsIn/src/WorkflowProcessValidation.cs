/*
 * Builds a breadth-first reachability map of a process's activities from its start activity and
 * offers lookups over those activities and their paths. The constructor stores the process, the
 * activities and the paths, and only when all three are non-null does it run
 * GenerateSimpleIncomingMap, once, storing the result as MappedActivities. Mapping writes
 * IterationNumber and MappedIndex onto the caller's own ActivityValidationWrap objects. Paths has
 * a public setter, but the map is built only in the constructor, so replacing Paths later leaves
 * MappedActivities unchanged.
 */
using Aras.Workflow;

using System;
using System.Collections.Generic;
using System.Linq;

namespace Aras.Server.Workflow.Abstractions.Internal
{
    /// <summary>
    /// Workflow Process validation data structure.
    /// </summary>
    public class WorkflowProcessValidation
    {


        public bool IsInited
        {
            get
            {
                return (this.Process != null && this.Activities != null && this.Paths != null) ? true : false;
            }
        }

        public bool IsMapped
        {
            get
            {
                // This is false when no activity has IsStart set, because the map builder then
                // returns null.
                return this.IsInited && this.MappedActivities != null;
            }
        }


        public List<ActivityValidationWrap> Activities { get; private set; }

        public List<ActivityValidationWrap> MappedActivities { get; private set; }

        public List<WorkflowProcessPath> Paths { get; set; }

        public WorkflowProcess Process { get; }

      
        public WorkflowProcessValidation(WorkflowProcess process, List<ActivityValidationWrap> activities = null, List<WorkflowProcessPath> paths = null)
        {
            this.Process = process;
            this.Activities = activities;
            this.Paths = paths;
            if (this.IsInited)
            {
                MappedActivities = GenerateSimpleIncomingMap();
            }
        }


        /// <summary>
        /// Processes _Activities and _Paths. Connects every process
        /// activity with their valid incoming activities.
        /// </summary>
        private List<ActivityValidationWrap> GenerateSimpleIncomingMap()
        {
            // Only the first activity flagged IsStart seeds the walk; any other flagged activity
            // is mapped only if it can be reached like an ordinary one.
            var startActivity = this.Activities.FirstOrDefault(p => p.IsStart);
            if (startActivity == null)
            {
                return null;
            }
          

            List<ActivityValidationWrap> mappedActivityList = new List<ActivityValidationWrap>();
            List<ActivityValidationWrap> nextActivityList = new List<ActivityValidationWrap>();
            List<ActivityValidationWrap> activityListForProcessing = new List<ActivityValidationWrap>();
          
            // IterationNumber counts layers from 1, while MappedIndex counts activities from 0
            // across all layers, so an activity's MappedIndex equals its position in the returned
            // list.
            int processIterationNumber = 0;
            int activityMapIndex = 0;

            activityListForProcessing.Add(startActivity);
            // Example: with start A and paths A→B, A→C, B→C and C→D, pass 1 gives A layer 1 and
            // index 0, then queues B and C. Pass 2 gives B index 1 and C index 2, skips C when
            // reached from B, and queues D. Pass 3 gives D index 3, and the loop ends.
            do
            {
                processIterationNumber++;
                for (int i = 0; i < activityListForProcessing.Count; i++)
                {
                    activityListForProcessing[i].IterationNumber = processIterationNumber;
                    activityListForProcessing[i].MappedIndex = activityMapIndex;
                    activityMapIndex++;
                }

                nextActivityList.AddRange(activityListForProcessing);
                // The whole layer is marked as mapped before it is expanded, so paths within the
                // layer or back to earlier layers are not followed again, which stops cycles from
                // looping.
                mappedActivityList.AddRange(nextActivityList);
                activityListForProcessing.Clear();

                foreach (WorkflowProcessActivity actItem in nextActivityList)
                {
                    var outgoingPaths = this.FindOutgoingPaths(actItem);
                    if (outgoingPaths != null)
                    {
                        foreach (var pathItem in outgoingPaths)
                        {
                            // Targets are looked up in the full Activities list by RelatedId; a
                            // path whose target id is not in the list is skipped.
                            var i = FindActivityListIndex(this.Activities, pathItem.RelatedId);

                            if (i != -1)
                            {
                                var targetActivity = this.Activities[i];
                                // The second check keeps an activity that is reached from two
                                // sources in the same layer from being queued twice.
                                if (!mappedActivityList.Contains(targetActivity) && !activityListForProcessing.Contains(targetActivity))
                                {
                                    activityListForProcessing.Add(targetActivity);
                                }
                            }
                        }
                    }
                }

                nextActivityList.Clear();
            } while (activityListForProcessing.Count > 0);


            var activitiesMapTable = ArrayHelper.CreateJaggedArray<bool>(this.Activities.Count);

            for (int idx = 0; idx < mappedActivityList.Count; idx++)
            {
                var actItem = mappedActivityList[idx];
                var outgoingPaths = this.FindOutgoingPaths(actItem);
                if (outgoingPaths != null)
                {
                    foreach (var pathItem in outgoingPaths)
                    {
                        var j = FindActivityListIndex(mappedActivityList, pathItem.RelatedId);

                        if (j != -1)
                        {
                            activitiesMapTable[j][idx] = true;
                        }
                    }
                }
            }

            // Activities never reached from the start are absent from this list and keep whatever
            // IterationNumber and MappedIndex they had before.
            return mappedActivityList;
        }


        /// <summary>
        /// Finds activity and returns list of it's outgoing paths.
        /// </summary>
        public List<WorkflowProcessPath> FindOutgoingPaths(WorkflowProcessActivity activity)
        {
            List<WorkflowProcessPath> paths = null;
            if (activity != null && this.IsInited)
            {
                paths = this.Paths.Where(pathItem => string.Equals(pathItem.SourceId, activity.Id, StringComparison.Ordinal)).ToList();
                // Empty matches become null, so callers test for null rather than Count == 0; null
                // is also returned for a null activity or an uninitialised instance.
                if (paths.Count == 0)
                {
                    paths = null;
                }
            }

            return paths;
        }


        public static int FindActivityListIndex(IList<ActivityValidationWrap> activityList, string activityId)
        {
            // A null list or a null or empty id returns -1 without searching; otherwise
            // ArrayHelper.FirstIndexOf searches for an ordinal Id match.
            if (activityList != null && !string.IsNullOrEmpty(activityId))
            {
                return ArrayHelper.FirstIndexOf(activityList, activity => string.Equals(activity.Id, activityId, StringComparison.Ordinal));
            }
            return -1;
        }


        /// <summary>
        /// Finds WP_Activity in mapped(valid) _Activities list by id.
        /// </summary>
        public WorkflowProcessActivity FindMappedActivity(string activityId)
        {
            if (!string.IsNullOrEmpty(activityId))
            {
                // Only MappedActivities is searched, so an activity unreachable from the start, or
                // any id while the map is null, yields null.
                var i = FindActivityListIndex(this.MappedActivities, activityId);
                if (i != -1)
                {
                    return MappedActivities[i];
                }
            }
            return null;
        }
    }
}
