/*
 * Holds the shared setup for output engines: XSLT arguments, image directory URLs, plugin
 * extensions and rendering events. XsltArguments is built lazily on first read from the image
 * directories current at that moment. Changing a directory afterwards has no effect on the
 * arguments until the protected setter resets them to null. Plugins are also created lazily and
 * bound to this engine.
 */
namespace NAssess.Engines
{
	using System;
	using System.Web;
	using System.Xml.Xsl;
	using System.Security.Policy;
	using System.Security.Permissions;
	using NAssess;

  /// <summary>
  /// Summary description for RenderingEngine.
  /// </summary>
	public abstract class RenderingEngine
	{
		#region Members & Constructors .................................................

		private XsltArgumentList xsltArguments;
		private PlugInExtensions plugins;

		public Uri WebDirectUrl;

		public abstract RenderingEngine.Target RenderTarget { get; }

		public event EventHandler Rendering;
		public event EventHandler Rendered;

		/// <summary>
		/// The null check lets the event be raised safely when there are no subscribers.
		/// </summary>
		protected void OnRendering( EventArgs e )
		{
			if ( this.Rendering != null )
				this.Rendering( this, e );
		}

		protected void OnRendered( EventArgs e )
		{
			if ( this.Rendered != null )
				this.Rendered( this, e );
		}

		/// <summary>
		/// The arguments that will be given to the transformer. <see cref="InitXsltArguments"/> 
		/// for information on what the default values are.
		/// </summary>
		public XsltArgumentList XsltArguments
		{
			get 
			{
				// The field is assigned before InitXsltArguments runs, so that method's own reads
				// of XsltArguments return this new list instead of building it again.
				if( this.xsltArguments == null )
				{
					this.xsltArguments = new XsltArgumentList();
					this.InitXsltArguments();
				}
				return this.xsltArguments;
			}
			// Only null is accepted, and it discards the current arguments so the next read
			// rebuilds them with the current image directories. Any other value throws.
			protected set 
			{
				if( value == null )
				{
					this.xsltArguments = null;
					return;
				}
				throw new ApplicationException( Resources.OnlyResetXsltArguments );
			}
		}
		protected virtual void InitXsltArguments()
		{
			// An XsltArgumentList allows one extension object per namespace, so an override that
			// calls this base method must not add another one under the same namespace.
			this.XsltArguments.AddExtensionObject( CommonXsltExtensionsNamespace, 
				new CommonXsltExtensionsFunctions( this ) );
			// SetXsltParam removes any existing value first, so calling it again replaces the
			// value instead of failing on a duplicate. A null value just removes the parameter.
			this.SetXsltParam( "imagesURL", string.Empty, this.ImagesDirectory );
			this.SetXsltParam( "imagesWithTextURL", string.Empty, this.ImagesWithTextDirectory );
		}

		protected void SetXsltParam( string name, string namespaceUri, object parameter )
		{
			this.XsltArguments.RemoveParam( name, namespaceUri );
			if ( parameter != null )
				this.XsltArguments.AddParam( name, namespaceUri, parameter );
		}

		/// <summary>
		/// Same replace-or-remove rule as SetXsltParam, keyed on the namespace alone.
		/// </summary>
		protected void SetXsltExtensionObject( string namespaceUri, object extension )
		{
			this.XsltArguments.RemoveExtensionObject( namespaceUri );
			if ( extension != null )
				this.XsltArguments.AddExtensionObject( namespaceUri, extension );
		}

		#region Plugins ..................................................................

		/// <summary>
		/// Created on first use so an engine that never takes a plugin never builds a registry.
		/// </summary>
		protected PlugInExtensions Plugins
		{
			get 
			{
				if( this.plugins == null )
				{
					this.plugins = new PlugInExtensions( this );
				}
				return this.plugins;
			}
		}

		public void PlugIn( IReportExtension plugin )
		{
			this.Plugins.Add( plugin );
		}

		public Uri ImagesDirectory
		{
			get { return this.imagesDirectory; }
			set 
			{
				if( value == null )
				{
					throw new ArgumentNullException( "ImagesDirectory" );
				}
				// The check runs on the absolute form. A directory URL without a final slash, such
				// as ".../images", is rejected, while ".../images/" passes.
				if( !value.AbsoluteUri.EndsWith("/") )
				{
					throw new ArgumentException( Resources.UrlRequiresTrailingSlash, "ImagesDirectory" );
				}
				this.imagesDirectory = value;
			}
		}

		public Uri ImagesWithTextDirectory
		{
			get { return this.imagesWithTextDirectory; }
			set 
			{
				if( value == null )
				{
					throw new ArgumentNullException( "ImagesWithTextDirectory" );
				}
				if( !value.AbsoluteUri.EndsWith("/") )
				{
					throw new ArgumentException( Resources.UrlRequiresTrailingSlash, "ImagesWithTextDirectory" );
				}
				this.imagesWithTextDirectory = value;
			}
		}
		
		/// <summary>
		/// Defaults used until a setter replaces them. These values are copied into the XSLT
		/// parameters when XsltArguments is first read.
		/// </summary>
		private Uri imagesDirectory = RenderingEngine.StdImagesDirectory;
		private Uri imagesWithTextDirectory = RenderingEngine.StdImagesWithTextDirectory;
			
		public static readonly Uri StdImagesDirectory = new Uri( "http://www.reports-host.example/common/reports/images/" );
		/// <summary>
		/// Resolved relative to the images directory, so because that URL ends in a slash the
		/// result is that directory with "en-US/" appended.
		/// </summary>
		public static readonly Uri StdImagesWithTextDirectory = new Uri( StdImagesDirectory, "en-US/" );

		#endregion  

		public const string CommonXsltExtensionsNamespace		= "http://nassess.privodex.edu/rendering";
		public const string CultureNamespace					= "http://nassess.privodex.edu/culture";

		public enum Target
		{
			Html,
			FO,
			Pdf
		}

		#endregion 

		#region Public Class Members
		public class RenderingException : ApplicationException
		{
			public RenderingException() {} 
			public RenderingException( string msg ) : base( msg ) {} 
			public RenderingException( string msg, Exception innerException ) : base( msg, innerException ) {} 
		}
	
		#endregion

		#region Public Class Members
		public class CommonXsltExtensionsFunctions
		{
			public CommonXsltExtensionsFunctions(RenderingEngine engine)
			{
				this.engine = engine; 
			}
			protected RenderingEngine engine;
		}
		#endregion
	}
}
