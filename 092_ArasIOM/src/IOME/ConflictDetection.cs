using System.Collections.Generic;
using Aras.IOM;

namespace Aras.IOME.ConflictDetection
{
    /// <summary>A rule as a client names it in a conflict detection request.</summary>
    public class ServiceConflictDetectionRule
    {
        /// <summary>The name of the server method that holds the rule.</summary>
        public string Name { get; set; }
    }

    /// <summary>One item of a configuration that breaks one rule.</summary>
    public class ConflictDetectionResult
    {
        public string RuleName { get; set; }
        public string ItemType { get; set; }
        public string ItemId { get; set; }
        public string Message { get; set; }
    }

    /// <summary>A check that each item of a configuration must pass.</summary>
    public interface IConflictDetectionRule
    {
        string Name { get; }

        /// <summary>Why the item conflicts with the rule, or null when it doesn't.</summary>
        string Check(Item item);
    }

    /// <summary>
    /// The base of the rules that server methods define; such a method's class is created with the
    /// connection and the method's name.
    /// </summary>
    public abstract class LocalConflictDetectionRule : IConflictDetectionRule
    {
        protected LocalConflictDetectionRule(IServerConnection connection, string name)
        {
            Connection = connection;
            Name = name;
        }

        protected IServerConnection Connection { get; }

        public string Name { get; }

        public abstract string Check(Item item);
    }

    /// <summary>
    /// Runs rules over a configuration: its items, their relationships and the related items within
    /// them, depth first. The rules reach the server through their own connections.
    /// </summary>
    public class ConflictDetector
    {
        public ConflictDetector(IServerConnection connection)
        {
        }

        /// <summary>One result for each rule and item that conflict, rule by rule in the given order.</summary>
        public IList<ConflictDetectionResult> CheckForConflicts(Item configuration, IList<IConflictDetectionRule> rules)
        {
            var items = new List<Item>();
            Collect(configuration, items);
            var results = new List<ConflictDetectionResult>();
            foreach (IConflictDetectionRule rule in rules)
            {
                foreach (Item item in items)
                {
                    string message = rule.Check(item);
                    if (message != null)
                    {
                        results.Add(new ConflictDetectionResult { RuleName = rule.Name, ItemType = item.getType(), ItemId = item.getID(), Message = message });
                    }
                }
            }
            return results;
        }

        private static void Collect(Item items, List<Item> found)
        {
            for (int i = 0; i < items.getItemCount(); i++)
            {
                Item item = items.getItemByIndex(i);
                found.Add(item);
                Item relationships = item.getRelationships();
                for (int j = 0; j < relationships.getItemCount(); j++)
                {
                    Item relationship = relationships.getItemByIndex(j);
                    found.Add(relationship);
                    Item related = relationship.getRelatedItem();
                    if (related != null)
                    {
                        Collect(related, found);
                    }
                }
            }
        }
    }
}
