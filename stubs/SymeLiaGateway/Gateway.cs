// Stands in for the SymeLia gateway server: an HTTP proxy on 127.0.0.1 that answers the API's
// requests from its own accounts and messages.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace SymeLiaGateway
{
	/// <summary>
	/// Serves the gateway's actions for accounts given as USER:PASSWORD:BALANCE.
	/// </summary>
	public class Gateway
	{
		private const	double							dblPrice	= 0.5;
		private			Dictionary<string, string>		_oPasswords	= new Dictionary<string, string>();
		private			Dictionary<string, double>		_oBalances	= new Dictionary<string, double>();
		private			Dictionary<string, string[]>	_oMessages	= new Dictionary<string, string[]>();
		private			int								_iLastID	= 0;
		private			TcpListener						_oListener;

		public Gateway( int iPort, string[] asAccounts )
		{
			foreach( string sAccount in asAccounts )
			{
				string[] asParts				= sAccount.Split( ':' );
				_oPasswords[ asParts[0] ]		= asParts[1];
				_oBalances[ asParts[0] ]		= Double.Parse( asParts[2], CultureInfo.InvariantCulture );
			}
			_oListener	= new TcpListener( IPAddress.Loopback, iPort );
			_oListener.Start();
		}

		public int Port
		{
			get { return ( (IPEndPoint) _oListener.LocalEndpoint ).Port; }
		}

		/// <summary>
		/// Answers one request after another, for good.
		/// </summary>
		public void Serve()
		{
			while( true )
			{
				using( TcpClient oClient = _oListener.AcceptTcpClient() )
				using( NetworkStream oStream = oClient.GetStream() )
				{
					StreamReader oReader	= new StreamReader( oStream );
					Uri oUrl				= new Uri( oReader.ReadLine().Split( ' ' )[1] );
					while( oReader.ReadLine().Length > 0 )
					{
					}
					Dictionary<string, string> oQuery = new Dictionary<string, string>();
					foreach( string sPair in oUrl.Query.TrimStart( '?' ).Split( '&' ) )
					{
						string[] asPair	= sPair.Split( '=' );
						oQuery[ asPair[0] ] = Uri.UnescapeDataString( asPair[1] );
					}
					string sBody		= "";
					string sCookie		= Answer( oQuery, ref sBody );
					string sResponse	= ( sCookie == null ? "HTTP/1.1 404 Not Found\r\n" : "HTTP/1.1 200 OK\r\nSet-Cookie: " + sCookie + "\r\n" )
						+ "Content-Length: " + Encoding.UTF8.GetByteCount( sBody ) + "\r\nConnection: close\r\n\r\n" + sBody;
					byte[] abResponse	= Encoding.UTF8.GetBytes( sResponse );
					oStream.Write( abResponse, 0, abResponse.Length );
				}
			}
		}

		/// <summary>
		/// Carries out one action; returns the cookie to set, or null for an unknown message or action.
		/// </summary>
		private string Answer( Dictionary<string, string> oQuery, ref string sBody )
		{
			string sUser		= oQuery["username"];
			string sPassword;
			if( !_oPasswords.TryGetValue( sUser, out sPassword ) || sPassword != oQuery["password"] )
			{
				return "Permit=NotAuthenticated";
			}
			string sAction		= oQuery["action"];
			if( sAction == "sendmsg" || sAction == "schedule" )
			{
				string[] asTo	= oQuery["to"].Split( ',' );
				if( asTo.Length * dblPrice > _oBalances[ sUser ] )
				{
					return "Status=NoCredit";
				}
				string sStatus	= sAction == "sendmsg" ? "Delivered to gateway"
					: "Scheduled for " + oQuery["date"] + " " + oQuery["time"];
				foreach( string sTo in asTo )
				{
					string sMsgID				= ( ++_iLastID ).ToString();
					_oMessages[ sMsgID ]		= new string[] { sUser, sStatus };
					_oBalances[ sUser ]			-= dblPrice;
					sBody						+= sMsgID + " " + sTo.Trim() + "\n";
				}
				return "Status=MSGSENT";
			}
			if( sAction == "getbalance" )
			{
				return "Balance=" + _oBalances[ sUser ].ToString( CultureInfo.InvariantCulture );
			}
			string[] asMessage;
			if( !_oMessages.TryGetValue( oQuery["msgid"], out asMessage ) || asMessage[0] != sUser )
			{
				return null;
			}
			if( sAction == "getmsgstatus" )
			{
				return "MsgStatus=" + asMessage[1].Replace( ' ', '+' );
			}
			return sAction == "getmsgcharge" ? "MsgCharge=" + dblPrice.ToString( CultureInfo.InvariantCulture ) : null;
		}

		public static void Main( string[] args )
		{
			new Gateway( Int32.Parse( args[0] ), args[1..] ).Serve();
		}
	}
}
