/*
 * Keeps a registry of report extensions bound to one rendering engine and routes XSLT nodes to
 * them. Add attaches each new extension to the engine once. Parse asks the registered extensions,
 * in the order they were added, to handle an element by its local name.
 */
namespace NAssess.Engines
{
	using System;
	using System.Collections;
	using System.Xml.XPath;


	/// <summary>Utility class to aid in the Rendering Engines</summary>
	public class PlugInExtensions 
	{
		#region Members and Constructors

		protected RenderingEngine stdParser;
		protected ArrayList extensions = new ArrayList();

		public PlugInExtensions( RenderingEngine stdParser ) 
		{
			this.stdParser = stdParser;
		}

    #endregion

		#region Methods

		public void Add( IReportExtension extensionObject )
		{
			if( extensionObject == null )
			{
				throw new ArgumentNullException( "extensionObject" );
			}
			// Contains uses the extension's Equals, so adding an equal extension twice is ignored
			// and AttachTo runs only once for it.
			if ( !extensions.Contains( extensionObject ) )
			{
				extensions.Add( extensionObject );
				extensionObject.AttachTo( this.stdParser );
			}
		}

		/// <summary> Parse the given element into XHtml
		/// </summary>
		/// <param name="tagToParse">the element to parse</param>
		/// <returns>A nodeset representing the parsed element</returns>
		public XPathNodeIterator Parse( XPathNodeIterator tagToParse )
		{
			if( tagToParse == null )
			{
				throw new ArgumentNullException( "tagToParse" );
			}
			string tagName = null;
			// Walks the nodes in order and returns the result of the first extension that accepts
			// the first claimable node. Later nodes and later extensions are never consulted after
			// a match.
			while( tagToParse.MoveNext() )
			{
				tagName = tagToParse.Current.LocalName;
				foreach( IReportExtension extension in this.extensions )
				{
					if( extension.CanParseTag( tagName ) )
					{
						return extension.Parse( tagToParse.Current );
					}
				}
			}
			// Reached on an empty iterator, where tagName is still null, or when no node is
			// claimed, where tagName holds the last node's name.
			throw new ApplicationException( string.Format( Resources.NoPluginRespondedToTag, tagName ) );

		}
		#endregion
	}
}
