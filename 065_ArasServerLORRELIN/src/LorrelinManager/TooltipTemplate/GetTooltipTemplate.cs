using Aras.Mediator;
using System.Collections.Generic;
namespace Aras.Server.Lorrelin.LorrelinManager.TooltipTemplate;

/// <exclude/>
internal sealed record GetTooltipTemplate(string TooltipTemplate, Dictionary<string, string> RequiredItemsIds, string ItemTypeName) : IAction<string>;
