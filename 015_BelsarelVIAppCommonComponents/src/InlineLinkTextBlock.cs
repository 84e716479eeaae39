/*
 * Shows a read-only rich text box whose Source string is split into plain runs and clickable
 * hyperlinks. Each time Source changes, the old document's hyperlinks are unhooked, a new document
 * with one paragraph is built, and every URL match becomes a Hyperlink wired to a handler that
 * opens the address through the shell.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Navigation;
using System.Text.RegularExpressions;
using Belsarel.VI.Core.Logging;

namespace Belsarel.VI.App.Common.Components
{
    /// <summary>
    /// Inherits from RichTextBox so that text and Hyperlink elements can share one flow document.
    /// </summary>
    public class InlineLinkTextBlock : RichTextBox
    {
        /// <summary>
        /// テキストボックス情報
        /// </summary>
        public string Source
        {
            get { return (string)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        /// <summary>
        /// Source の DependencyProperty
        /// </summary>
        public static readonly DependencyProperty SourceProperty = DependencyProperty.Register(
            nameof(Source), typeof(string), typeof(InlineLinkTextBlock),
             new FrameworkPropertyMetadata("", UpdateTextBlocks));
        
        public InlineLinkTextBlock()
        {
            // Read-only stops the user from editing the generated text, and IsDocumentEnabled lets
            // the hyperlinks inside the document receive clicks.
            this.IsReadOnly = true;
            this.IsDocumentEnabled = true;
        }
        
        private static void UpdateTextBlocks(DependencyObject s, DependencyPropertyChangedEventArgs e)
        {
            var textBlock = s as InlineLinkTextBlock;
            // Skips any sender that is not this control type or has no document.
            if(textBlock?.Document !=null)
            {
                if (textBlock.Document.Blocks != null)
                {
                    foreach (var block in textBlock.Document.Blocks)
                    {
                        if (block is Paragraph paragraph && paragraph.Inlines != null)
                        {
                            foreach (var inRun in paragraph.Inlines)
                            {
                                if (inRun is Hyperlink link) 
                                {
                                    // Detaches the handler from the old links before the document
                                    // is replaced; only direct paragraph inlines are scanned,
                                    // which matches how links are added below.
                                    link.RequestNavigate -= textBlock.Hyperlink_RequestNavigate;
                                }
                            }
                        }
                    }
                }

                // 対応する表示文言を追加していく
                textBlock.Document = new FlowDocument();
                var para = new Paragraph();
                textBlock.Document.Blocks.Add(para);
    
                // A null or empty Source leaves the new document holding a single empty paragraph.
                if (string.IsNullOrEmpty(textBlock.Source)) { return; }

                // Matches http, https or ftp followed by "://" and a run of the listed URL
                // characters, so a match ends at whitespace or any character outside that set.
                var linkRefixMatchCol = Regex.Matches(textBlock.Source, @"(https?|ftp):\/\/[-_.!~*\'()a-zA-Z0-9;\/?:\@&=+\$,%#]+");
                if (linkRefixMatchCol.Count == 0)
                {
                    para.Inlines.Add(new Run(textBlock.Source));
                }
                else
                {
                    // tmpSource holds the part of Source not yet consumed, and Source.Length minus
                    // its length is the number of characters already consumed.
                    var tmpSource = textBlock.Source;

                    foreach (Match match in linkRefixMatchCol)
                    {
                        // Converts the match's absolute index into an index within tmpSource.
                        // Example: for an 18-character Source with one 10-character match at index
                        // 4, the offset is 0, so the first 4 characters become a plain run, 14
                        // remain, the link takes 10, and the last 4 are added after the loop.
                        var plainAddress = tmpSource.Substring(0, match.Index - (textBlock.Source.Length - tmpSource.Length));
                        var pbTmp = new Run(plainAddress);

                        para.Inlines.Add(pbTmp);

                        tmpSource = tmpSource.Remove(0, plainAddress.Length);

                        var hyperLink = new Hyperlink()
                        {
                            NavigateUri = new Uri(match.Value),
                        };

                        // Each new link uses this same handler, which the next Source change
                        // detaches again.
                        hyperLink.RequestNavigate += textBlock.Hyperlink_RequestNavigate;
                        hyperLink.Inlines.Add(new Run(match.Value));
                        para.Inlines.Add(hyperLink);

                        // Drops the link text so the next match's offset is computed from the text
                        // that follows it.
                        tmpSource = tmpSource.Remove(0, match.Value.Length);
                    }

                    // Adds whatever text follows the last link; nothing is added when Source ends
                    // in a link.
                    if (!string.IsNullOrEmpty(tmpSource))
                    {
                        para.Inlines.Add(new Run(tmpSource));
                    }
                }
            }
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            try
            {
                // UseShellExecute hands the link's address to the shell's default handler; any
                // exception from this is logged rather than allowed to escape the event.
                Process.Start(new ProcessStartInfo
                {
                    FileName =((Hyperlink)sender).NavigateUri.ToString(),
                    UseShellExecute = true,
                });
            }
            catch (Exception ex)
            {
                // リンク先を開けなかった場合はログを出力する
                LogManager.Logger.Error("Hyperlink_Navigation error!", ex);
            }
        }
    }
}
