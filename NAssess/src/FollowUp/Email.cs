/*
 * Base type for stored email templates. A subject and a format-string body are merged with
 * per-recipient values and sent over SMTP. The private persist properties split the sender into
 * address and display name and rebuild the MailAddress from either part. Equality and hashing
 * follow Id once it is nonzero. An instance with Id zero is equal only to itself.
 */
namespace NAssess.FollowUp
{
	using System;
	using System.Globalization;
	using System.Net.Mail;
	using System.Reflection;

  /// <summary>
  /// Summary description for Email.
  /// </summary>
  public abstract class Email
  {
		
	#region Properties ..................................................................

	public virtual MailAddress From
	{
		get { return this.from; }
		set { this.from = value; }
	}

	/// <summary>
	/// Setting the address keeps any existing display name. Setting null clears the whole sender,
	/// display name included. An address that MailAddress cannot parse throws a FormatException.
	/// </summary>
	private string persistFromAddress
	{
		get 
		{ 
			if ( this.From == null )
				return null;
			return this.From.Address;
		}
		set
		{
			if ( value == null )
			{
				this.From = null;
				return;
			}
			if ( this.From != null && this.From.DisplayName != null )
				this.From = new MailAddress( value, this.From.DisplayName );
			else
				this.From = new MailAddress( value );
		}
	}

	/// <summary>
	/// Setting the address and the display name in either order keeps both parts, because each
	/// setter reuses the other's current part. Null here also clears the whole sender.
	/// </summary>
	private string persistFromDisplayName
	{
		get 
		{ 
			if ( this.From == null )
				return null;
			return this.From.DisplayName;
		}
		set
		{
			if ( value == null )
			{
				this.From = null;
				return;
			}
			if ( this.From != null )
				this.From = new MailAddress( this.From.Address, value );
			else
				this.From = new MailAddress( "sometemporary@email.com", value );
		}
	}

	public virtual string Body 
	{
		get { return this.body; }
		set { this.body = value; }
	}

	public virtual bool IsHtml
	{
		get { return this.isHtml; }
		set { this.isHtml = value; }
	}

	public virtual string Subject
	{
		get { return this.subject; } 
		set { this.subject = value; }
	}

	public virtual int Id
	{
		get { return this.id; }
		private set { this.id = value; }
	}

	#endregion

	#region Fields ......................................................................

	private MailAddress from;
	private string body;
	private bool isHtml;
	private string subject;
	private int id;

	#endregion

	#region Non-Public Constructors and Methods .........................................

	protected Email()
	{
	}

	#endregion

	#region Public Methods ..............................................................

	/// <summary> Sends an email to an email address </summary>
	/// <param name="recipient"> the email address to recieve the email</param>
	/// <param name="args"> the format string args </param>
	public virtual void Send( MailAddress recipient, params object[] args )
	{
		if ( recipient == null )
			throw new ArgumentNullException( "recipient" );
		if ( args == null )
			throw new ArgumentNullException( "args" );

		// The recipient's display name becomes {0} in the body, so the caller's args shift to {1}
		// onward. Example: the body "Dear {0}, code {1}" with args ("X12") gives "Dear <name>,
		// code X12".
		object[] formatArgs = new object[ args.Length + 1 ];
		formatArgs[ 0 ] = recipient.DisplayName;
		args.CopyTo( formatArgs, 1 );

		//creates and sets the email variables and sends it
		MailMessage emailMessage = new MailMessage( this.From, recipient );
		emailMessage.Subject = this.Subject;
		// A null Body, or a placeholder beyond args.Length, makes string.Format throw before any
		// mail is sent.
		emailMessage.Body = string.Format( this.Body, formatArgs );
		emailMessage.IsBodyHtml = this.IsHtml;

		// The parameterless SmtpClient takes its host and port from the application's mail
		// configuration.
		SmtpClient client = new SmtpClient();
		client.Send( emailMessage );
	}

	#endregion

	#region Equals, GetHashCode .........................................................

	public override bool Equals( object obj )
	{
		Email toTest = obj as Email;
		if( toTest == null )
			return false;
		// Two Id-zero instances are compared by reference. An Id-zero instance never equals one
		// with an assigned Id, because 0 differs from any nonzero Id.
		if( this.Id == default( int ) && toTest.Id == default( int ) )
			return object.ReferenceEquals( this, toTest );
		return this.Id == toTest.Id;
	}
		
	public override int GetHashCode()
	{
		if( this.Id == default( int ) )
			return base.GetHashCode();
		// GetCurrentMethod resolves to this method, so the type name is always Email. A subclass
		// with Id 5 therefore hashes the same string as an Email with Id 5, matching Equals, which
		// also ignores the subclass.
		return ( System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName 
			+ '#' + this.Id.ToString( CultureInfo.InvariantCulture ) ).GetHashCode();
	}

	#endregion
}
}
