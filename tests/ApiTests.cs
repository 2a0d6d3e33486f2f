using System;
using System.Globalization;
using System.Net;
using System.Threading;
using SymeLia.Api;
using SymeLiaGateway;
using Xunit;

/// <summary>
/// Each job of the API against the gateway stand-in, then the failures the jobs rest on.
/// </summary>
public class ApiTests
{
	private	Api		_oApi	= new Api();
	private	string	_sMsg	= "";

	static ApiTests()
	{
		// Port 0 lets the system pick a free port, which Port reads back. Against the fixed 0.5
		// charge, bob falls by halves and poor can pay for one message but not two.
		Gateway oGateway			= new Gateway( 0, new string[] { "ann:pw:100", "bob:pw:10", "poor:pw:0.5" } );
		new Thread( oGateway.Serve ) { IsBackground = true }.Start();
		WebRequest.DefaultWebProxy	= new WebProxy( "127.0.0.1", oGateway.Port );
	}

	private string SendOne()
	{
		Assert.True( _oApi.SendMessage( "ann", "pw", "111", "Hello", ref _sMsg ) );
		return _oApi.GetMessageIDs().Split( ' ' )[0];
	}

	[Fact]
	public void SendMessageToTwoNumbers()
	{
		Assert.True( _oApi.SendMessage( "ann", "pw", "111,222", "Hello", ref _sMsg ) );
		Assert.StartsWith( "Message was submitted", _sMsg );
	}

	[Fact]
	public void ScheduleMessageKeepsDateAndTime()
	{
		Assert.True( _oApi.ScheduleMessage( "ann", "pw", "111", "Later", "2026-12-24", "10:30", ref _sMsg ) );
		string sMsgID	= _oApi.GetMessageIDs().Split( ' ' )[0];
		Assert.Equal( "Scheduled for 2026-12-24 10:30", _oApi.GetMessageStatus( "ann", "pw", sMsgID, ref _sMsg ) );
	}

	[Fact]
	public void GetBalanceFallsByTheCharges()
	{
		_oApi.SendMessage( "bob", "pw", "111,222", "Hello", ref _sMsg );
		Assert.Equal( 9, _oApi.GetBalance( "bob", "pw", ref _sMsg ) );
		// Two recipients at 0.5 took bob from 10 to 9. The comma-decimal culture then checks that
		// the dot-formatted reply still reads as 8.5.
		CultureInfo.CurrentCulture	= new CultureInfo( "de-DE" );
		_oApi.SendMessage( "bob", "pw", "111", "Hello", ref _sMsg );
		Assert.Equal( 8.5, _oApi.GetBalance( "bob", "pw", ref _sMsg ) );
	}

	[Fact]
	public void GetMessageIDsListsEachNumber()
	{
		_oApi.SendMessage( "ann", "pw", "111,222", "Hello", ref _sMsg );
		string[] asLines	= _oApi.GetMessageIDs().Trim().Split( '\n' );
		Assert.EndsWith( " 111", asLines[0] );
		Assert.EndsWith( " 222", asLines[1] );
	}

	[Fact]
	public void GetMessageStatusRestoresSpaces()
	{
		Assert.Equal( "Delivered to gateway", _oApi.GetMessageStatus( "ann", "pw", SendOne(), ref _sMsg ) );
	}

	[Fact]
	public void GetMessageChargeReadsTheCharge()
	{
		CultureInfo.CurrentCulture	= new CultureInfo( "de-DE" );
		Assert.Equal( 0.5, _oApi.GetMessageCharge( "ann", "pw", SendOne(), ref _sMsg ) );
	}

	[Fact]
	public void FailuresAreReported()
	{
		Assert.False( _oApi.SendMessage( "ann", "pw", "111", new string( 'x', 161 ), ref _sMsg ) );
		Assert.Equal( "The length of message should not exceed 160 characters.", _sMsg );
		Assert.False( _oApi.SendMessage( "poor", "pw", "111,222", "Hello", ref _sMsg ) );
		Assert.Equal( "Failure in delivering message to SymeLia Gateway.", _sMsg );
		Assert.Throws<ArgumentNullException>( () => _oApi.GetBalance( "", "pw", ref _sMsg ) );
		Assert.Null( _oApi.GetMessageStatus( "ann", "pw", "999999", ref _sMsg ) );
		Assert.Equal( -1, _oApi.GetMessageCharge( "ann", "pw", "999999", ref _sMsg ) );
	}

	[Fact]
	public void WrongPasswordIsRefused()
	{
		string sMsgID	= SendOne();
		Assert.False( _oApi.SendMessage( "ann", "wrong", "111", "Hello", ref _sMsg ) );
		Assert.Equal( "Login information to Gateway is incorrect.", _sMsg );
		Assert.Equal( -1, _oApi.GetMessageCharge( "ann", "wrong", sMsgID, ref _sMsg ) );
	}
}
