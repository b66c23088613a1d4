/*
 * Builds a MacCsharpExpressionVisitor for one item type, combining six collaborators injected once
 * at construction with the ItemTypeInfo given on each call. Each Create call returns a new
 * visitor, so state one visitor gathers while walking an expression is not shared with visitors
 * from other calls.
 */
using Aras.Server.Core;
using Aras.Server.Core.AccessControl.Mandatory.CSharpExpressions;

namespace Aras.Server.Core.AccessControl.Mandatory;

internal class MacCsharpExpressionVisitorCreator : IMacCsharpExpressionVisitorCreator
{
    private readonly IXProperties _xProperties;
    private readonly ICachePermissions _cachePermissions;
    private readonly ICacheItemType _cacheItemType;
    private readonly IXPropertyExpressionHandler _xPropertyExpressionHandler;
    private readonly IExpressionTypeConverter _expressionTypeConverter;
    private readonly ICSharpMethodCallExpressionGenerator _cSharpMethodGenerator;

    public MacCsharpExpressionVisitorCreator(
        IXProperties xProperties,
        ICachePermissions cachePermissions, 
        ICacheItemType cacheItemType,
        IXPropertyExpressionHandler xPropertyExpressionHandler,
        IExpressionTypeConverter expressionTypeConverter, 
        ICSharpMethodCallExpressionGenerator cSharpMethodGenerator)
    {
        _xProperties = xProperties;
        _cachePermissions = cachePermissions;
        _cacheItemType = cacheItemType;
        _xPropertyExpressionHandler = xPropertyExpressionHandler;
        _expressionTypeConverter = expressionTypeConverter;
        _cSharpMethodGenerator = cSharpMethodGenerator;
    }

    /// <summary>
    /// The visitor's constructor takes itemTypeInfo fourth, between the caches and the expression
    /// helpers; this argument order must stay in step with that constructor.
    /// </summary>
    public MacCsharpExpressionVisitor Create(ItemTypeInfo itemTypeInfo)
    {
        return new MacCsharpExpressionVisitor(
                _xProperties, 
                _cachePermissions, 
                _cacheItemType, 
                itemTypeInfo,
                _xPropertyExpressionHandler,
                _expressionTypeConverter,
                _cSharpMethodGenerator);
    }
}
