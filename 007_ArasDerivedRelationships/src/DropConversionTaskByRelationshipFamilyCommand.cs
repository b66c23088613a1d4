/*
 * Deletes every ConversionTask whose USER_DATA contains the given relationship family id as a
 * substring, using one where-clause delete. An error response is rethrown as an
 * InnovatorServerException.
 */
using System;
using System.Globalization;

using Aras.IOM;
using Aras.Server.Core;
namespace Aras.DerivedRelationships
{
  internal sealed class DropConversionTaskByRelationshipFamilyCommand : ICommand<DropConversionTaskByRelationshipFamilyContext>
  {
    private readonly Innovator _innovator;
    public DropConversionTaskByRelationshipFamilyCommand(Innovator innovator)
    {
      _innovator = innovator;
    }

    public void Execute(DropConversionTaskByRelationshipFamilyContext context)
    {
      if (context == null)
      {
        throw new ArgumentNullException("context");
      }

      string derivedRelationshipFamilyId = context.RelationshipFamilyId;
      // Single quotes are doubled so the id stays inside the SQL string literal of the where
      // clause; a null id becomes an empty string.
      string escapedFamilyId = (derivedRelationshipFamilyId ?? string.Empty).Replace("'", "''");

      Item deleteConversionTask = _innovator.newItem("ConversionTask");
      deleteConversionTask.setAttribute(
        "where",
        string.Format(CultureInfo.InvariantCulture, "USER_DATA LIKE '%{0}%'", escapedFamilyId));
      Item result = deleteConversionTask.apply("delete");

      if (result.isError())
      {
        throw new InnovatorServerException(result.dom);
      }
    }
  }
}
