// Prints every error of the whole game with none left out, method bodies included (csc skips bodies while
// declaration errors remain; a semantic model binds them anyway). Usage: diag REPO_ROOT [> log]
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;

// The repository root must be the first argument; without it args[0] throws.
var root = Path.GetFullPath(args[0]);
// Both asset folders must exist, or EnumerateFiles throws.
var files = new[] { "001_Assets", "002_Assets" }.SelectMany(d => Directory.EnumerateFiles(Path.Combine(root, d), "*.cs", SearchOption.AllDirectories)).ToList();
// DEBUG is defined so code under #if DEBUG is parsed and checked too.
var parse = new CSharpParseOptions(LanguageVersion.Latest, preprocessorSymbols: new[] { "DEBUG" });
// The order of the parallel parse does not matter, since the output is sorted below.
var trees = files.AsParallel().Select(f => CSharpSyntaxTree.ParseText(File.ReadAllText(f), parse, f)).ToList();
// Host runtime assemblies chosen by name, the build's dlls and the package dlls form the
// references; the built Assembly-CSharp.dll is left out so its types are not defined a second
// time.
var refs = ((string)AppContext.GetData("TRUSTED_PLATFORM_ASSEMBLIES")).Split(Path.PathSeparator)
    .Where(p => Path.GetFileName(p).StartsWith("System") || Path.GetFileName(p) is "mscorlib.dll" or "netstandard.dll" or "Microsoft.CSharp.dll" or "Microsoft.Win32.Primitives.dll")
    .Concat(Directory.EnumerateFiles(Path.Combine(root, "bin/Debug/net10.0"), "*.dll").Where(p => !p.EndsWith("Assembly-CSharp.dll")))
    .Concat(PackageDlls(root))
    .Select(p => MetadataReference.CreateFromFile(p)).ToList();
var comp = CSharpCompilation.Create("Assembly-CSharp", trees, refs, new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary, allowUnsafe: true));
// Declaration diagnostics can also show up in a semantic model's list, so Distinct drops the
// repeats.
var diags = trees.AsParallel().SelectMany(t => comp.GetSemanticModel(t).GetDiagnostics()).ToList().Concat(comp.GetDeclarationDiagnostics())
    .Where(d => d.Severity == DiagnosticSeverity.Error).Distinct().ToList();
// Errors with no source tree have a null path and sort first.
foreach (var d in diags.OrderBy(d => d.Location.SourceTree?.FilePath).ThenBy(d => d.Location.SourceSpan.Start))
{
    var span = d.Location.GetLineSpan();
    // Roslyn counts lines and columns from zero; adding one gives the compiler's own
    // path(line,col) form.
    Console.WriteLine($"{span.Path}({span.StartLinePosition.Line + 1},{span.StartLinePosition.Character + 1}): error {d.Id}: {d.GetMessage()} [x]");
}
// The count goes to stderr so a redirected log holds only the errors.
Console.Error.WriteLine($"{diags.Count} errors");

// The dlls of the game's NuGet packages (a class library's bin does not hold them).
static IEnumerable<string> PackageDlls(string root)
{
    var nuget = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".nuget/packages");
    var csproj = File.ReadAllText(Path.Combine(root, "Assembly-CSharp.csproj"));
    // Only references whose Include comes before Version in the tag are matched.
    foreach (System.Text.RegularExpressions.Match m in System.Text.RegularExpressions.Regex.Matches(csproj, "PackageReference Include=\"([^\"]+)\" Version=\"([^\"]+)\""))
    {
        // NuGet stores packages under their lower-cased id, then the version.
        var lib = Path.Combine(nuget, m.Groups[1].Value.ToLowerInvariant(), m.Groups[2].Value, "lib");
        if (!Directory.Exists(lib)) continue;
        // The first framework folder found in this order wins; a package with none of them adds no
        // dlls.
        var tfm = new[] { "net8.0", "net6.0", "netstandard2.1", "netstandard2.0", "net45" }.Select(t => Path.Combine(lib, t)).FirstOrDefault(Directory.Exists);
        if (tfm != null) foreach (var dll in Directory.EnumerateFiles(tfm, "*.dll")) yield return dll;
    }
}
