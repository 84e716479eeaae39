/*
 * Supplies a RoslynPad editor, through IClassificationHighlightColors, with the AvalonEdit colour
 * to use for each Roslyn classification name. A fixed set of RGB colours is held in private fields
 * and reached through role-named private properties. Those colours are placed into a string-keyed
 * immutable map that is built lazily the first time a brush is requested. GetBrush looks a
 * classification name up in that map and falls back to a light-grey default when the name is
 * absent. Colours are frozen before GetBrush hands them out, and several classification names
 * share one colour instance.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Media;
using ICSharpCode.AvalonEdit.Highlighting;
using Microsoft.CodeAnalysis.Classification;
using RoslynPad.Editor;

namespace Belsarel.VI.App.ModelingTool.Models
{
    /// <summary>
    /// Callers reach colours only through GetBrush and the DefaultBrush property. The fields and
    /// role-named properties are private.
    /// </summary>
    public class HighlightColors : IClassificationHighlightColors
    {
        #region ClassificationTypeName

        /// <summary>
        /// This is a literal key for brace-matching spans, needed because the map is keyed by plain
        /// strings. Lookups use the default ordinal string comparison, so a caller must pass
        /// exactly this lowercase text, with its single space, for the brace colour to apply.
        /// </summary>
        private const string _classificationTypeName__BraceMatching = "brace matching";

        #endregion

        /// <summary>
        /// Fallback for any classification name not in the map: a light-grey (220, 220, 220)
        /// foreground with no background or weight. It is one shared instance, created unfrozen and
        /// frozen by GetBrush the first time a lookup misses.
        /// </summary>
        public HighlightingColor DefaultBrush { get; } = new HighlightingColor()
                                                         {
                                                             Foreground = new SimpleHighlightingBrush(Color.FromRgb(220, 220, 220))
                                                         };

        /// <summary>
        /// The map is built on the first read of Value and reused afterwards. A Lazy created with
        /// only a factory uses thread-safe execution-and-publication mode, so concurrent first
        /// calls still run the factory once.
        /// </summary>
        private readonly Lazy<ImmutableDictionary<string, HighlightingColor>> _map;

        /// <summary>
        /// Each colour field is readonly and set only by its initializer. All of them stay mutable
        /// until the map is first built, because the entries freeze them at that point. Which
        /// syntax a field colours is decided by the role-named properties and map entries further
        /// down, not by the field's name.
        /// </summary>
        private readonly HighlightingColor _attributeNameColor = new HighlightingColor()
                                                                 {
                                                                     Foreground = new SimpleHighlightingBrush(Color.FromRgb(237, 148, 192))
                                                                 };

        private readonly HighlightingColor _classNameColor = new HighlightingColor()
                                                             {
                                                                 Foreground = new SimpleHighlightingBrush(Color.FromRgb(186, 139, 248))
                                                             };

        private readonly HighlightingColor _delegateNameColor = new HighlightingColor()
                                                                {
                                                                    Foreground = new SimpleHighlightingBrush(Color.FromRgb(225, 191, 255))
                                                                };

        private readonly HighlightingColor _enumNameColor = new HighlightingColor()
                                                            {
                                                                Foreground = new SimpleHighlightingBrush(Color.FromRgb(57, 204, 143))
                                                            };

        private readonly HighlightingColor _extensionMethodNameColor = new HighlightingColor()
                                                                       {
                                                                           Foreground = new SimpleHighlightingBrush(Color.FromRgb(133,
                                                                                                                                  196,
                                                                                                                                  108))
                                                                       };

        /// <summary>
        /// This is the only colour that also sets a font weight. Text resolving to SymbolColor,
        /// which covers static symbols and property names, is therefore drawn bold as well as
        /// coloured.
        /// </summary>
        private readonly HighlightingColor _fieldNameColor = new HighlightingColor()
                                                             {
                                                                 Foreground = new SimpleHighlightingBrush(Color.FromRgb(102, 195, 204)),
                                                                 FontWeight = FontWeights.Bold
                                                             };

        private readonly HighlightingColor _methodNameColor = new HighlightingColor()
                                                              {
                                                                  Foreground = new SimpleHighlightingBrush(Color.FromRgb(108, 149, 235))
                                                              };

        private readonly HighlightingColor _operatorOrPunctuationColor = new HighlightingColor()
                                                                         {
                                                                             Foreground = new SimpleHighlightingBrush(Color.FromRgb(155,
                                                                                                                                    155,
                                                                                                                                    155))
                                                                         };

        private readonly HighlightingColor _preprocessorTextColor = new HighlightingColor()
                                                                    {
                                                                        Foreground = new SimpleHighlightingBrush(Color.FromRgb(214, 157, 133))
                                                                    };

        private readonly HighlightingColor _punctuationCollor = new HighlightingColor()
                                                                {
                                                                    Foreground = new SimpleHighlightingBrush(Color.FromRgb(200, 200, 200))
                                                                };

        private readonly HighlightingColor _xmlDocCommentAttributeNameColor = new HighlightingColor()
                                                                              {
                                                                                  Foreground = new
                                                                                      SimpleHighlightingBrush(Color.FromRgb(233, 213, 133))
                                                                              };

        private readonly HighlightingColor _xmlDocCommentCommentColor = new HighlightingColor()
                                                                        {
                                                                            Foreground = new SimpleHighlightingBrush(Color.FromRgb(96, 139, 78))
                                                                        };


        /// <summary>
        /// This is the only colour with a background: grey text on a dark blue fill. Brace-matching
        /// spans therefore get a filled background and not only a different foreground.
        /// </summary>
        private readonly HighlightingColor _bracematchingcolor = new HighlightingColor()
                                                                 {
                                                                     Foreground = new SimpleHighlightingBrush(Color.FromRgb(220, 220, 220)),
                                                                     Background = new SimpleHighlightingBrush(Color.FromRgb(14, 69, 131))
                                                                 };

        /// <summary>
        /// The map uses these role-named accessors, and the field names do not follow the roles.
        /// For example, NumberColor returns _attributeNameColor (237, 148, 192) and MethodNameColor
        /// returns _enumNameColor (57, 204, 143). To change which syntax gets which colour, edit
        /// these lines or the map entries; renaming fields has no effect.
        /// </summary>
        private HighlightingColor NumberColor                    => _attributeNameColor;
        private HighlightingColor TypeNameColor                  => _classNameColor;
        /// <summary>
        /// InterfaceNameColor serves enum, interface, type-parameter and event names, so changing
        /// it recolours all four.
        /// </summary>
        private HighlightingColor InterfaceNameColor             => _delegateNameColor;
        private HighlightingColor MethodNameColor                => _enumNameColor;
        /// <summary>
        /// CommentColor is used only for ordinary comments. Documentation-comment parts go through
        /// the XmlDocComment properties below.
        /// </summary>
        private HighlightingColor CommentColor                   => _extensionMethodNameColor;
        /// <summary>
        /// SymbolColor is shared by static symbols and property names, and carries the bold weight
        /// of _fieldNameColor.
        /// </summary>
        private HighlightingColor SymbolColor                    => _fieldNameColor;
        /// <summary>
        /// KeywordColor serves both Keyword and ControlKeyword entries.
        /// </summary>
        private HighlightingColor KeywordColor                   => _methodNameColor;
        private HighlightingColor PreprocessorKeywordColor       => _operatorOrPunctuationColor;
        /// <summary>
        /// StringColor is used for both regular and verbatim string literals.
        /// </summary>
        private HighlightingColor StringColor                    => _preprocessorTextColor;
        /// <summary>
        /// XmlDocCommentAttributeColor covers attribute name, quotes and value. XmlDocCommentColor
        /// covers comment, delimiter, entity reference, name, processing instruction and text. Only
        /// the CDATA section uses XmlDocCommentCDataSectionColor.
        /// </summary>
        private HighlightingColor XmlDocCommentAttributeColor    => _punctuationCollor;
        private HighlightingColor XmlDocCommentCDataSectionColor => _xmlDocCommentAttributeNameColor;
        private HighlightingColor XmlDocCommentColor             => _xmlDocCommentCommentColor;
        private HighlightingColor BraceMatchingColor             => _bracematchingcolor;

        /// <summary>
        /// The constructor only wraps the map-building lambda in the Lazy. No dictionary is built
        /// and no colour is frozen until GetOrCreateMap is first called.
        /// </summary>
        public HighlightColors()
        {
            // The lambda fills a mutable Dictionary through indexer initializers and then copies
            // it into an ImmutableDictionary with the default string comparer. Because these are
            // indexer assignments, a repeated key silently overwrites the earlier entry instead of
            // throwing. Several entries share one instance, for example StringColor for both
            // string-literal names, so Freeze is called on colours that are already frozen; its
            // IsFrozen check makes those calls no-ops. Class, delegate, module, struct and
            // namespace names all share TypeNameColor.
            _map = new Lazy<ImmutableDictionary<string, HighlightingColor>>(() =>
                                                                                ((new Dictionary<string, HighlightingColor>()
                                                                                  {
                                                                                      //comment, keyword, keyword - control, number, 
                                                                                      // preprocessor keyword, string, 
                                                                                      // static symbol, string - verbatim
                                                                                      [ClassificationTypeNames.Comment] =
                                                                                          Freeze(CommentColor),
                                                                                      [ClassificationTypeNames.Keyword] =
                                                                                          Freeze(KeywordColor),
                                                                                      [ClassificationTypeNames.ControlKeyword] =
                                                                                          Freeze(KeywordColor),
                                                                                      [ClassificationTypeNames.NumericLiteral] =
                                                                                          Freeze(NumberColor),
                                                                                      [ClassificationTypeNames.PreprocessorKeyword] =
                                                                                          Freeze(PreprocessorKeywordColor),
                                                                                      [ClassificationTypeNames.StringLiteral] =
                                                                                          Freeze(StringColor),
                                                                                      [ClassificationTypeNames.StaticSymbol] =
                                                                                          Freeze(SymbolColor),
                                                                                      [ClassificationTypeNames.VerbatimStringLiteral] =
                                                                                          Freeze(StringColor),

                                                                                      // class name, delegate name, enum name, interface name, module name,
                                                                                      // struct name, type parameter name
                                                                                      [ClassificationTypeNames.ClassName] =
                                                                                          Freeze(TypeNameColor),
                                                                                      [ClassificationTypeNames.DelegateName] =
                                                                                          Freeze(TypeNameColor),
                                                                                      [ClassificationTypeNames.EnumName] =
                                                                                          Freeze(InterfaceNameColor),
                                                                                      [ClassificationTypeNames.InterfaceName] =
                                                                                          Freeze(InterfaceNameColor),
                                                                                      [ClassificationTypeNames.ModuleName] =
                                                                                          Freeze(TypeNameColor),
                                                                                      [ClassificationTypeNames.StructName] =
                                                                                          Freeze(TypeNameColor),
                                                                                      [ClassificationTypeNames.TypeParameterName] =
                                                                                          Freeze(InterfaceNameColor),

                                                                                      // method name, extension method name
                                                                                      [ClassificationTypeNames.MethodName] =
                                                                                          Freeze(MethodNameColor),
                                                                                      [ClassificationTypeNames.ExtensionMethodName] =
                                                                                          Freeze(MethodNameColor),

                                                                                      // property name
                                                                                      [ClassificationTypeNames.PropertyName] =
                                                                                          Freeze(SymbolColor),

                                                                                      // event name
                                                                                      [ClassificationTypeNames.EventName] =
                                                                                          Freeze(InterfaceNameColor),

                                                                                      // namespace name
                                                                                      [ClassificationTypeNames.NamespaceName] =
                                                                                          Freeze(TypeNameColor),

                                                                                      // xml doc comment - attribute name
                                                                                      [ClassificationTypeNames.XmlDocCommentAttributeName] =
                                                                                          Freeze(XmlDocCommentAttributeColor),

                                                                                      // xml doc comment - attribute quotes
                                                                                      [ClassificationTypeNames.XmlDocCommentAttributeQuotes] =
                                                                                          Freeze(XmlDocCommentAttributeColor),

                                                                                      // xml doc comment - attribute value
                                                                                      [ClassificationTypeNames.XmlDocCommentAttributeValue] =
                                                                                          Freeze(XmlDocCommentAttributeColor),

                                                                                      // xml doc comment - cdata section
                                                                                      [ClassificationTypeNames.XmlDocCommentCDataSection] =
                                                                                          Freeze(XmlDocCommentCDataSectionColor),

                                                                                      // xml doc comment - comment
                                                                                      [ClassificationTypeNames.XmlDocCommentComment] =
                                                                                          Freeze(XmlDocCommentColor),

                                                                                      // xml doc comment - delimiter
                                                                                      [ClassificationTypeNames.XmlDocCommentDelimiter] =
                                                                                          Freeze(XmlDocCommentColor),

                                                                                      // xml doc comment - entity reference
                                                                                      [ClassificationTypeNames.XmlDocCommentEntityReference] =
                                                                                          Freeze(XmlDocCommentColor),

                                                                                      // xml doc comment - name
                                                                                      [ClassificationTypeNames.XmlDocCommentName] =
                                                                                          Freeze(XmlDocCommentColor),

                                                                                      // xml doc comment - processing instruction
                                                                                      [ClassificationTypeNames.XmlDocCommentProcessingInstruction] =
                                                                                          Freeze(XmlDocCommentColor),

                                                                                      // xml doc comment - text
                                                                                      [ClassificationTypeNames.XmlDocCommentText] =
                                                                                          Freeze(XmlDocCommentColor),

                                                                                      // brace matching
                                                                                      [_classificationTypeName__BraceMatching] =
                                                                                          Freeze(BraceMatchingColor)
                                                                                  }).ToImmutableDictionary()));
        }

        /// <summary>
        /// This method is virtual so a derived class can supply its own table. GetBrush reads only
        /// through this method, so an override replaces every lookup, and a name the override omits
        /// still falls back to DefaultBrush.
        /// </summary>
        protected virtual ImmutableDictionary<string, HighlightingColor> GetOrCreateMap()
        {
            // The first call forces the lazy build; later calls return the same immutable
            // instance.
            return _map.Value;
        }

        /// <summary>
        /// Resolves one classification name to a colour. A hit returns the frozen instance stored
        /// in the map; a miss leaves defaultObject null and returns DefaultBrush. For example,
        /// ClassificationTypeNames.NumericLiteral yields NumberColor, while a name with no entry
        /// yields the 220, 220, 220 grey.
        /// </summary>
        public HighlightingColor GetBrush(string classificationTypeName)
        {
            // The boolean result is not used. On a miss TryGetValue sets the out variable to its
            // default, which is null for this reference type, and the next line relies on that
            // null.
            GetOrCreateMap().TryGetValue(classificationTypeName, out var defaultObject);
            // DefaultBrush is frozen here on its first miss, not at construction; after that, the
            // guard in Freeze skips it. A map value is never null, because every entry is the
            // result of a Freeze call on a constructed colour.
            return defaultObject ?? Freeze(DefaultBrush);
        }

        /// <summary>
        /// Returns the same instance it was given, so frozen colours are shared between map entries
        /// and callers. The IsFrozen check lets repeated calls on a shared instance pass without
        /// freezing it again.
        /// </summary>
        private static HighlightingColor Freeze(HighlightingColor color)
        {
            if (!color.IsFrozen)
                color.Freeze();
            return color;
        }
    }
}
