/*
 * Tests four Roslyn analyzers by compiling small C# snippets against fake Aras types and comparing
 * the diagnostic ids each analyzer reports. Each theory case gives a snippet and either the one id
 * it expects or null for none. Analyze builds the compilation, checks that it compiles without
 * errors, runs one analyzer and returns the distinct ids it reported.
 */
using System;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using Aras.Analyzers;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.Diagnostics;
using Xunit;

namespace Backend.Tests.Analyzers;

public class AnalyzerTests
{
    /// <summary>
    /// Every assembly of the running runtime is referenced, so snippets can use framework types
    /// such as System.Security.SecurityElement alongside the fake types.
    /// </summary>
    private static readonly MetadataReference[] References = ((string) AppContext.GetData("TRUSTED_PLATFORM_ASSEMBLIES"))
        .Split(Path.PathSeparator).Select(path => (MetadataReference) MetadataReference.CreateFromFile(path)).ToArray();

    // The fake types stand where user code sees them: Aras.IOM, Aras.Server.Core and Aras.Server.Security.
    private const string Types = @"
namespace Aras.IOM
{
    public class Item { public Item apply() => this; public Item loadAML(string aml) => this; }
    public class Innovator { public Item applyAML(string aml) => null; public Item applySQL(string sql) => null; }
}
namespace Aras.Server.Core
{
    public class InnovatorDatabase { public string QuoteValue(string value) => value; public object ExecuteSQL(string sql) => null; }
}
namespace Aras.Server.Security
{
    public class Identity { public static Identity GetByName(string name) => null; }
    public class Permissions { public static bool GrantIdentity(Identity identity) => true; }
}
";

    private static string[] Analyze(DiagnosticAnalyzer analyzer, string code)
    {
        // The snippet becomes the body of a class named Method, after the fake namespaces, so a
        // case only writes a member such as "Aras.IOM.Item M(...) => ...".
        var source = Types + "class Method { " + code + " }";
        var compilation = CSharpCompilation.Create("Sample", new[] {CSharpSyntaxTree.ParseText(source)}, References,
            new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary));
        // A snippet that fails to compile would give no analyzer diagnostics and so pass a null
        // case by accident; this assertion makes such a case fail instead.
        Assert.Empty(compilation.GetDiagnostics().Where(d => d.Severity == DiagnosticSeverity.Error));
        // Only distinct ids come back, so an analyzer that reports the same rule twice in one
        // snippet still matches a single expected id.
        return compilation.WithAnalyzers(ImmutableArray.Create(analyzer)).GetAnalyzerDiagnosticsAsync().Result
                          .Select(d => d.Id).Distinct().ToArray();
    }

    [Theory]
    [InlineData("Aras.IOM.Item M(Aras.IOM.Innovator inn, string name) => inn.applyAML(\"<Item keyed_name='\" + name + \"'/>\");", "IA1000")]
    [InlineData("Aras.IOM.Item M(Aras.IOM.Innovator inn, string name) => inn.applyAML($\"<Item keyed_name='{name}'/>\");", "IA1000")]
    [InlineData("Aras.IOM.Item M(Aras.IOM.Innovator inn, string name) => inn.applyAML(\"<Item keyed_name='\" + System.Security.SecurityElement.Escape(name) + \"'/>\");", null)]
    [InlineData("Aras.IOM.Item M(Aras.IOM.Innovator inn, string name, int count) { name = System.Security.SecurityElement.Escape(name); return inn.applyAML(\"<Item keyed_name='\" + name + \"' n='\" + count + \"'/>\"); }", null)]
    public void AmlQueryWithUnescapedValueIsReported(string code, string expectedId)
    {
        // A null expected id means an empty array, so the escaped cases pass only when the
        // analyzer reports nothing at all.
        Assert.Equal(expectedId == null ? new string[0] : new[] {expectedId}, Analyze(new EscapeUnsafeParametersInAmlQueriesAnalyzer(), code));
    }

    [Theory]
    [InlineData("object M(Aras.Server.Core.InnovatorDatabase db, string name) => db.ExecuteSQL(\"select id from PART where name = '\" + name + \"'\");", "IA1001")]
    [InlineData("object M(Aras.Server.Core.InnovatorDatabase db, string name) => db.ExecuteSQL(\"select id from PART where name = \" + db.QuoteValue(name));", null)]
    public void SqlQueryWithUnquotedValueIsReported(string code, string expectedId)
    {
        Assert.Equal(expectedId == null ? new string[0] : new[] {expectedId}, Analyze(new EscapeUnsafeParametersInSqlQueriesAnalyzer(), code));
    }

    [Theory]
    [InlineData("void M(Aras.IOM.Item item) { item.apply(); }", "IA1100")]
    [InlineData("Aras.IOM.Item M(Aras.IOM.Item item) { var result = item.apply(); return result; }", null)]
    public void DiscardedApplyResultIsReported(string code, string expectedId)
    {
        Assert.Equal(expectedId == null ? new string[0] : new[] {expectedId}, Analyze(new UseResultOfItemApplyMethodAnalyzer(), code));
    }

    [Theory]
    [InlineData("bool M() => Aras.Server.Security.Permissions.GrantIdentity(Aras.Server.Security.Identity.GetByName(\"Super User\"));", "IA1002")]
    [InlineData("bool M() { var id = Aras.Server.Security.Identity.GetByName(\"super user\"); return Aras.Server.Security.Permissions.GrantIdentity(id); }", "IA1002")]
    [InlineData("bool M() => Aras.Server.Security.Permissions.GrantIdentity(Aras.Server.Security.Identity.GetByName(\"Administrators\"));", null)]
    public void GrantingSuperUserIsReported(string code, string expectedId)
    {
        // The first two cases spell the name in different letter case and both expect IA1002, so
        // the check must ignore case and also follow the name through a local variable;
        // "Administrators" expects nothing.
        Assert.Equal(expectedId == null ? new string[0] : new[] {expectedId}, Analyze(new DoNotUseSuperUserAsPrivilegeEscalation(), code));
    }
}
