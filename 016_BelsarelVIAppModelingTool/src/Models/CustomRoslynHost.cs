/*
 * Sets up a RoslynPad host for editing C# scripts. The scripts run with ScriptParameter as their
 * host object, so its members can be used directly in script code. Default editor assemblies and
 * metadata references are used unless the caller passes its own. Each project it creates is a
 * script submission. A later submission references the previous one instead of carrying its own
 * metadata references, which chains the submissions.
 */
using System;
using System.Collections.Immutable;
using System.Collections.Generic;
using System.Reflection;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Belsarel.Rennemex.Runtime;
using RoslynPad.Roslyn;

namespace Belsarel.VI.App.ModelingTool.Models
{
    public class CustomRoslynHost : RoslynHost
    {
        /// <summary>
        /// Loaded by name when the type is first used; a missing assembly makes type initialization
        /// fail.
        /// </summary>
        private static readonly IEnumerable<Assembly> _defaultHostAssemblies = new[]
        {
            Assembly.Load("RoslynPad.Roslyn.Windows"),
            Assembly.Load("RoslynPad.Editor.Windows")
        };

        /// <summary>
        /// Adds the assemblies that contain Object, Regex, Enumerable and File to the namespace
        /// defaults, and passes ScriptParameter in the type list.
        /// </summary>
        private static readonly RoslynHostReferences _defaultHostReferences = RoslynHostReferences.NamespaceDefault.With(new[]
        {
            MetadataReference.CreateFromFile(typeof(System.Object).Assembly.Location),
            MetadataReference.CreateFromFile(typeof(System.Text.RegularExpressions.Regex).Assembly.Location),
            MetadataReference.CreateFromFile(typeof(System.Linq.Enumerable).Assembly.Location),
            MetadataReference.CreateFromFile(typeof(System.IO.File).Assembly.Location)
        }, null, null, null, new[] { typeof(ScriptParameter) });

        /// <summary>
        /// A null argument selects the matching static default; disabledDiagnostics is passed to
        /// the base unchanged.
        /// </summary>
        public CustomRoslynHost(IEnumerable<Assembly> additionalAssemblies = null, RoslynHostReferences references = null, ImmutableArray<string>? disabledDiagnostics = null)
            : base(additionalAssemblies ?? _defaultHostAssemblies, references ?? _defaultHostReferences, disabledDiagnostics)
        {
        }

        /// <summary>
        /// Builds the project as a script: parse options use SourceCodeKind.Script, and the script
        /// class is named after the document. Example: with args.Name null, both the project and
        /// the script class are named "Program".
        /// </summary>
        protected override Microsoft.CodeAnalysis.Project CreateProject(Solution solution, DocumentCreationArgs args, CompilationOptions compilationOptions, Microsoft.CodeAnalysis.Project previousProject = null)
        {
            if (args is null)
                throw new ArgumentNullException(nameof(args));

            if (compilationOptions is null)
                throw new ArgumentNullException(nameof(compilationOptions));

            if (solution is null)
                throw new ArgumentNullException(nameof(solution));

            string name = args.Name ?? "Program";
            var projId = ProjectId.CreateNewId(name);

            var parseOptions = new CSharpParseOptions(LanguageVersion.Latest, DocumentationMode.Parse, SourceCodeKind.Script);
            compilationOptions = compilationOptions.WithScriptClassName(name);

            solution = solution.AddProject(ProjectInfo.Create(
                projId,
                VersionStamp.Create(),
                name,
                name,
                LanguageNames.CSharp,
                compilationOptions: compilationOptions,
                parseOptions: parseOptions,
                metadataReferences: previousProject != null ? ImmutableArray<MetadataReference>.Empty : DefaultReferences,
                projectReferences: previousProject != null ? new[] {
                    new ProjectReference(previousProject.Id) } : null,
                isSubmission: true,
                hostObjectType: typeof(Belsarel.Rennemex.Runtime.ScriptParameter)));

            return solution.GetProject(projId);
        }
    }
}
