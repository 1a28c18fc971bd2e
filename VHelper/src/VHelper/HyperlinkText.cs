/*
 * Turns text containing markdown-style links of the form [text](uri) into WPF inline elements and
 * exposes this as an attached property. Setting InlinesSource on a TextBlock or Paragraph rebuilds
 * that element's Inlines from the string. Ordinary text becomes plain runs, and each link becomes
 * a Hyperlink that opens its target through the shell when clicked.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace VHelper
{
    public static class HyperlinkText
    {
        // Uses markdown syntax for hyperlinks: [displaytext](http://target.uri)  
        private static readonly Regex MarkdownLinkPattern = new Regex(@"\[([^]]+)\]\(([^)]+)\)");

        public static readonly DependencyProperty InlinesSourceProperty = DependencyProperty.RegisterAttached(
        "InlinesSource", typeof(String), typeof(HyperlinkText), 
        new PropertyMetadata(null,
        OnPropertyValueChanged));

        /// <summary>
        /// Takes a string containing markdown link syntax (eg. "I am a [link](http://example.com).")
        /// and replaces it with the equivalent <see cref="Inline"/> elements.
        /// </summary>
        /// <param name="text">Any string of text, including markdown hyperlinks.</param>
        /// <returns>A collections of inline elements that can be used with a <see cref="TextBlock"/> or <see cref="Paragraph"/>.</returns>
        public static IEnumerable<Inline> TextToInlines(this String text )
        {
          var lInlines = new List<Inline>();
          while( !String.IsNullOrEmpty( text ) )
          {
            var lLinkmatch = MarkdownLinkPattern.Match(text); 
            if( lLinkmatch.Success 
              && lLinkmatch.Groups.Count == 3 
              && Uri.TryCreate( lLinkmatch.Groups[2].Value , UriKind.Absolute , out Uri lTargetUri ) )
            {
              lInlines.Add( new Run() { Text = text.Substring( 0 , lLinkmatch.Index ) });
              text = text.Substring( lLinkmatch.Index + lLinkmatch.Length );
              
              var lHyperlink= new Hyperlink() { NavigateUri = lTargetUri };
              lHyperlink.Inlines.Add( new Run() { Text = lLinkmatch.Groups[1].Value });
              lHyperlink.ToolTip = lTargetUri.ToString();
              lHyperlink.RequestNavigate += ( aSource  , aE ) =>
              {
                  // Opens the absolute URI with the system's default handler via Process.Start.
                  System.Diagnostics.Process.Start( aE.Uri.AbsoluteUri );
              };
              lInlines.Add( lHyperlink );
            
              continue;
            }

            if( lLinkmatch.Success )
            {
              lInlines.Add( new Run() { Text = text.Substring( 0 , lLinkmatch.Index + 1 ) });
              text = text.Substring( lLinkmatch.Index + 1 );
              continue;
            }

            lInlines.Add( new Run( ) { Text = text } );
            text = null;
          }

          return lInlines;
        }
        
        public static String GetInlinesSource( DependencyObject element )
        {
            return (String)element.GetValue( InlinesSourceProperty );
        }

        public static void SetInlinesSource( DependencyObject element , String value )
        {
            element.SetValue( InlinesSourceProperty , value );
        }

        private static void OnPropertyValueChanged( DependencyObject target , DependencyPropertyChangedEventArgs e )
        {
            InlineCollection lInlines=null;

            if( target is TextBlock )
            {
                lInlines = ( ( TextBlock) target).Inlines;
            }
            else if( target is Paragraph)
            {
                lInlines = ( ( Paragraph ) target ).Inlines;
            }

            // Other element types are ignored. A null value just clears the element, because
            // TextToInlines returns an empty list for null or empty text.
            if( lInlines != null )
            {
                lInlines.Clear();
                foreach( var lInline in ( ( String ) e.NewValue ).TextToInlines() )
                {
                    lInlines.Add( lInline );
                }
            }
        }
    }
}
