/*
 * Creates a conversion task from a fixed conversion rule and returns the new task's id through the
 * context. Execute loads the rule with one level of related items and throws
 * InnovatorServerException if loading fails. It then passes the wrapped rule to the conversion
 * manager, whose configuration callback fills the task's user data from the template and sets the
 * OnConvert handler's user data to the conversion method name.
 */
using System.Globalization;
using Aras.ConversionFramework.Management;
using Aras.IOM;
using Aras.Server.Core;

namespace Aras.DerivedRelationships;

/// <summary>
/// Create conversion task command.
/// Creates Conversion Task configured to update Relationship Family.
/// </summary>
internal sealed class CreateDerivedRelationshipsConversionTaskCommand : ICommand<CreateDerivedRelationshipsConversionTaskContext>
{
    // Rule related to Relationship Family
    private const string DerivedRelationshipGeneratorRuleId = "56FBFE9272D34D50BD8811AEB7F5B76C";

    // Method name which is associated with on convert event handler
    private const string ConversionTaskOnConvertMethodName = "dr_ConversionTaskOnConvert";

    // Template for conversion task user data. It contains departure ids of Relationship Families
    // which need to be updated and id of Relationship Family which should be updated
    private const string UserDataTemplate = "<AML>\r\n\t<Item type=\"dr_RelationshipFamily\" id=\"{0}\">\r\n\t\t<departure_ids>{1}</departure_ids>{2}\r\n\t</Item>\r\n</AML>";

    private readonly Innovator _innovator;

    public CreateDerivedRelationshipsConversionTaskCommand(Innovator innovator)
    {
        _innovator = innovator;
    }

    /// <inheritdoc />
    public void Execute(CreateDerivedRelationshipsConversionTaskContext context)
    {
        Item generatorRuleItem = _innovator.newItem("ConversionRule", "get");
        generatorRuleItem.setID(DerivedRelationshipGeneratorRuleId);
        // With levels set to 1, the rule is fetched together with its first level of related
        // items.
        generatorRuleItem.setAttribute("levels", "1");
        generatorRuleItem = generatorRuleItem.apply();
        if (generatorRuleItem.isError())
        {
            throw new InnovatorServerException(generatorRuleItem.dom);
        }

        // The fetched item is attached to the model through its ItemContext before the model is
        // given to the conversion manager.
        var rule = new Aras.ConversionFramework.Models.ConversionRule();
        ((Aras.ConversionFramework.Models.DAL.ItemContext)rule).Item = generatorRuleItem;
        var conversionManager = new InnovatorConversionManager(_innovator.getConnection());
        string conversionTaskId = conversionManager.CreateConversionTask(
            rule,
            (task) =>
            {
                // For family "F1", departure ids ["A", "B"] and no remediation date, this writes
                // id "F1", departure_ids "A,B" and nothing for {2}. IsAutoRemediation adds its
                // element only when a remediation date is present.
                task.UserData = string.Format(
                    CultureInfo.InvariantCulture,
                    UserDataTemplate,
                    context.RelationshipFamilyId,
                    string.Join(",", context.DepartureIds),
                    !string.IsNullOrEmpty(context.RemediationCreatedOn)
                        ? Environment.NewLine
                          + "\t\t<remediation_created_on>" + context.RemediationCreatedOn + "</remediation_created_on>"
                          + (context.IsAutoRemediation
                              ? Environment.NewLine + "\t\t<is_auto_remediation>1</is_auto_remediation>"
                              : string.Empty)
                        : string.Empty);

                // Single throws unless the created task has exactly one OnConvert handler. That
                // handler's user data names the method to run.
                task.ConversionTaskEventHandlers
                    .Single(handler => handler.EventType == Aras.ConversionFramework.Models.ConversionTaskEventType.OnConvert)
                    .UserData = ConversionTaskOnConvertMethodName;
            });
        // The id is returned to the caller through the mutable context property.
        context.CreatedConversionTaskId = conversionTaskId;
    }
}
