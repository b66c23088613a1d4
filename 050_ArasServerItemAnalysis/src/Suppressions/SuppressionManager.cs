/*
 * Loads suppression rules from XML supplied by content managers and answers whether a given
 * violation is suppressed. UpdateSuppressedRules clears all rules and errors, then reads each
 * manager's XML. Each child element of /itemAnalysis/suppressions becomes a rule through
 * SuppressedRuleFactory, using the element name as the category and its template text. Load
 * problems are collected in Errors instead of being thrown. Until UpdateSuppressedRules runs, the
 * rule set is empty and nothing is suppressed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

namespace Aras.Server.ItemAnalysis.Suppressions
{
  internal class SuppressionManager
  {
    private readonly IReadOnlyCollection<ISuppressionContentManager> _contentManagers;
    /// <summary>
    /// A set, so adding a rule equal to one already present has no effect; how equal rules are
    /// detected depends on the rule type's equality.
    /// </summary>
    private readonly ISet<ISuppressedRule> _suppressedRules;
    private readonly ICollection<string> _errors;

    /// <summary>
    /// A live view over the error list, so it reflects later updates rather than a snapshot.
    /// </summary>
    public IEnumerable<string> Errors => _errors.AsEnumerable<string>();

    public SuppressionManager(IReadOnlyCollection<ISuppressionContentManager> contentManagers)
    {
      _contentManagers = contentManagers;
      _suppressedRules = new HashSet<ISuppressedRule>();
      _errors = new List<string>();
    }

    public void UpdateSuppressedRules()
    {
      ClearSuppressedRules();
      _errors.Clear();

      foreach (var contentManager in _contentManagers)
      {
        LoadSuppressedRules(contentManager.ReadSuppressionXmlContents());
      }
    }

    public bool IsSuppressedRule(ViolationSuppressionContext context)
    {
      var violation = context.Violation;
      // Categories match ignoring case, so a "whereattribute" violation is checked against
      // "WhereAttribute" rules. Only those rules run their own IsSatisfiedBy.
      return _suppressedRules
        .Where(r => string.Equals(r.Category, violation.Category, System.StringComparison.OrdinalIgnoreCase))
        .Any(r => r.IsSatisfiedBy(context));
    }

    private void ClearSuppressedRules()
    {
      _suppressedRules.Clear();
    }

    private void LoadSuppressedRules(string xmlContents)
    {
      // Null or empty contents add no rules and no error.
      if (string.IsNullOrEmpty(xmlContents))
      {
        return;
      }

      // A null resolver means external entities and DTDs are not fetched; comments, whitespace and
      // processing instructions are dropped while reading.
      var settings = new XmlReaderSettings // https://learn.microsoft.com/en-us/dotnet/core/compatibility/fx-core#xmlreadersettings-prohibit-dtd-by-default
      {
        XmlResolver = null,
        IgnoreComments = true,
        IgnoreWhitespace = true,
        IgnoreProcessingInstructions = true
      };

      using (var reader = XmlReader.Create(new StringReader(xmlContents), settings))
      {
        ReadSuppressionRules(reader);
      }
    }

    private void ReadSuppressionRules(XmlReader xmlReader)
    {
      var doc = new XmlDocument() { XmlResolver = null }; // https://learn.microsoft.com/en-us/dotnet/core/compatibility/fx-core#xmldocument-prohibit-dtd-by-default
      try
      {
        // Malformed XML records the parser's message and skips this manager's contents; the other
        // managers still load.
        doc.Load(xmlReader);
      }
      catch (XmlException xmlException)
      {
        _errors.Add(xmlException.Message);
        return;
      }

      var suppressionNodes = doc.SelectNodes("/itemAnalysis/suppressions/*");
      foreach (XmlNode suppressionNode in suppressionNodes)
      {
        var category = suppressionNode.Name;
        // The indexer returns the first child element named "template", or null if there is none.
        var templateNode = suppressionNode["template"];
        if (templateNode == null)
        {
          _errors.Add($"Suppression '{category}' has no template element.");
          continue;
        }

        // InnerText joins all text inside the template element, including the text of nested
        // elements.
        var template = templateNode.InnerText;
        ISuppressedRule loadedItemRule = null;
        // Rule creation failures of these two exception types are recorded and the entry is
        // skipped. Any other exception propagates out of UpdateSuppressedRules.
        try
        {
          loadedItemRule = SuppressedRuleFactory.CreateRule(category, template);
        }
        catch (Exception ex) when (ex is ItemAnalysisEngineException || ex is System.ArgumentNullException)
        {
          _errors.Add(ex.Message);
          continue;
        }

        AddSuppressedRuleItem(loadedItemRule);
      }
    }

    private void AddSuppressedRuleItem(ISuppressedRule ruleItem)
    {
      if (!_suppressedRules.Contains(ruleItem))
      {
        _suppressedRules.Add(ruleItem);
      }
    }
  }
}
