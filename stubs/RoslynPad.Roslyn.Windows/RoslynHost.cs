// Stand-in for RoslynPad's Roslyn host (RoslynPad.Roslyn: RoslynHost, RoslynHostReferences, DocumentCreationArgs):
// plain stand-in. The host keeps a Roslyn workspace; each document the editor opens gets a C# project made by
// CreateProject (which a subclass can override) with the host's references and imports.
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Reflection;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.Host.Mef;
using Microsoft.CodeAnalysis.Text;

namespace RoslynPad.Roslyn
{
    public class DocumentCreationArgs
    {
        public DocumentCreationArgs(string workingDirectory, string name = null)
        {
            WorkingDirectory = workingDirectory;
            Name = name;
        }

        public string WorkingDirectory { get; }

        public string Name { get; }
    }

    /// <summary>
    /// The metadata references and namespace imports given to the documents' projects.
    /// </summary>
    public class RoslynHostReferences
    {
        /// <summary>
        /// The core libraries with the usual namespaces imported.
        /// </summary>
        public static RoslynHostReferences NamespaceDefault { get; } = new RoslynHostReferences(
            new[] { typeof(object).Assembly, Assembly.Load("System.Runtime"), typeof(Enumerable).Assembly }
                .Select(assembly => (MetadataReference)MetadataReference.CreateFromFile(assembly.Location)).ToImmutableArray(),
            ImmutableArray.Create("System", "System.Collections.Generic", "System.IO", "System.Linq", "System.Text", "System.Threading.Tasks"));

        private RoslynHostReferences(ImmutableArray<MetadataReference> references, ImmutableArray<string> imports)
        {
            References = references;
            Imports = imports;
        }

        public ImmutableArray<MetadataReference> References { get; }

        public ImmutableArray<string> Imports { get; }

        /// <summary>
        /// These references and imports plus the given ones: metadata references, namespaces, assemblies, assembly
        /// files, and types whose namespace is imported and whose assembly is referenced.
        /// </summary>
        public RoslynHostReferences With(IEnumerable<MetadataReference> references = null, IEnumerable<string> imports = null,
            IEnumerable<Assembly> assemblyReferences = null, IEnumerable<string> assemblyPathReferences = null,
            IEnumerable<Type> typeNamespaceImports = null)
        {
            var types = typeNamespaceImports?.ToList() ?? new List<Type>();
            var paths = (assemblyPathReferences ?? Enumerable.Empty<string>())
                .Concat((assemblyReferences ?? Enumerable.Empty<Assembly>()).Concat(types.Select(t => t.Assembly)).Select(a => a.Location));
            var allReferences = References
                .Concat(references ?? Enumerable.Empty<MetadataReference>())
                .Concat(paths.Select(path => MetadataReference.CreateFromFile(path)))
                .GroupBy(reference => reference.Display)
                .Select(group => group.First());
            var allImports = Imports
                .Concat(imports ?? Enumerable.Empty<string>())
                .Concat(types.Select(t => t.Namespace))
                .Where(name => !string.IsNullOrEmpty(name))
                .Distinct();
            return new RoslynHostReferences(allReferences.ToImmutableArray(), allImports.ToImmutableArray());
        }
    }

    public class RoslynHost
    {
        private readonly AdhocWorkspace _workspace;

        private readonly RoslynHostReferences _references;

        private readonly ImmutableArray<string> _disabledDiagnostics;

        /// <param name="additionalAssemblies">Assemblies added to Roslyn's MEF composition.</param>
        public RoslynHost(IEnumerable<Assembly> additionalAssemblies = null, RoslynHostReferences references = null, ImmutableArray<string>? disabledDiagnostics = null)
        {
            var assemblies = MefHostServices.DefaultAssemblies.Concat(additionalAssemblies ?? Enumerable.Empty<Assembly>()).Distinct();
            _workspace = new AdhocWorkspace(MefHostServices.Create(assemblies));
            _references = references ?? RoslynHostReferences.NamespaceDefault;
            _disabledDiagnostics = disabledDiagnostics ?? ImmutableArray<string>.Empty;
        }

        public ImmutableArray<MetadataReference> DefaultReferences => _references.References;

        /// <summary>
        /// Adds a document with the text in a new project and returns its id.
        /// </summary>
        public DocumentId AddDocument(DocumentCreationArgs args, string text)
        {
            var options = new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary, usings: _references.Imports)
                .WithSpecificDiagnosticOptions(_disabledDiagnostics.Select(id => new KeyValuePair<string, ReportDiagnostic>(id, ReportDiagnostic.Suppress)));
            var project = CreateProject(_workspace.CurrentSolution, args, options);
            var documentId = DocumentId.CreateNewId(project.Id);
            var solution = project.Solution.AddDocument(documentId, args.Name ?? "Program", SourceText.From(text ?? string.Empty));
            Apply(solution);
            return documentId;
        }

        public void UpdateDocument(DocumentId documentId, string text)
        {
            Apply(_workspace.CurrentSolution.WithDocumentText(documentId, SourceText.From(text ?? string.Empty)));
        }

        protected virtual Project CreateProject(Solution solution, DocumentCreationArgs args, CompilationOptions compilationOptions, Project previousProject = null)
        {
            var name = args.Name ?? "Program";
            var id = ProjectId.CreateNewId(name);
            solution = solution.AddProject(ProjectInfo.Create(id, VersionStamp.Create(), name, name, LanguageNames.CSharp,
                compilationOptions: compilationOptions, metadataReferences: DefaultReferences));
            return solution.GetProject(id);
        }

        private void Apply(Solution solution)
        {
            if (!_workspace.TryApplyChanges(solution))
            {
                throw new InvalidOperationException("The workspace did not take the change.");
            }
        }
    }
}
