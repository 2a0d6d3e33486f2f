/*
 * Wraps an HTTP text-message gateway. Each public method checks its arguments, fills one of the
 * URL templates with URI-escaped values and passes the URL to SendRequest. SendRequest issues the
 * request and reads the reply cookies rather than the body. It maps the first matching cookie to a
 * success flag, a caller message in sMsg and an optional result object. Send and schedule calls
 * also store the raw reply body in _sWebPage, so GetMessageIDs reflects only the latest such call
 * on the same instance.
 */
using System;
using System.Net;
using System.IO;
using System.Text;

namespace SymeLia.Api
{
	public class Api
	{
		/*******************************************************/
		/********** F I E L D S    S T A R T *******************/
		/*******************************************************/
		private	const		string	sRealtimeWebRequest	= "http://www.symelia.example/api/apiCol.php?action=sendmsg&username={0}&password={1}&to={2}&text={3}";
		/// <summary>
		/// Each template takes its values in placeholder order. Callers escape the values first,
		/// because String.Format inserts them exactly as given.
		/// </summary>
		private const		string	sScheduleWebRequest	= "http://www.symelia.example/api/apiCol.php?action=schedule&username={0}&password={1}&to={2}&text={3}&date={4}&time={5}";
		private const		string	sMsgIDWebRequest	= "http://www.symelia.example/api/apiCol.php?action=getmsgid&username={0}&password={1}&index={2}";
		private const		string	sMsgStatusWebRequest	= "http://www.symelia.example/api/apiCol.php?action=getmsgstatus&username={0}&password={1}&msgid={2}";
		private const		string	sMsgChargeWebRequest	= "http://www.symelia.example/api/apiCol.php?action=getmsgcharge&username={0}&password={1}&msgid={2}";
		private const       string	sBalanceWebRequest	= "http://www.symelia.example/api/apiCol.php?action=getbalance&username={0}&password={1}";
		/// <summary>
		/// Compared with the Status cookie after trimming and upper-casing, so " msgsent " also
		/// counts as sent.
		/// </summary>
		private const		string	sMsgSent			= "MSGSENT";
		/// <summary>
		/// Reply body of the latest send or schedule request. It starts empty, so GetMessageIDs
		/// returns an empty string before any send.
		/// </summary>
		private				string	_sWebPage			= "";  
		/*******************************************************/
		/********** F I E L D S    E N D *******************/
		/*******************************************************/


		public Api()
		{
		}

		/// <summary>
		/// Returns false without setting sMsg when any argument is null. The 160-character limit
		/// applies to the trimmed text, so 165 characters with 10 leading spaces count as 155 and
		/// are sent.
		/// </summary>
		public bool SendMessage( string sAccount, string sAccountPassword, string sTo, string sText, ref string sMsg )
		{
			bool bRet = false;
			if( sAccount == null || sAccountPassword == null 
				|| sTo == null || sText == null )
			{
				bRet = false;
			}
			else if( sText.Trim().Length <= 160 )
			{
				string sNewWebRequest	= String.Format(sRealtimeWebRequest, Uri.EscapeDataString( sAccount ),
					Uri.EscapeDataString( sAccountPassword ), Uri.EscapeDataString( sTo ), Uri.EscapeDataString( sText.Trim() ) );
				Object oMsgID;
				bRet	= SendRequest( sNewWebRequest, ref sMsg, out oMsgID, true );
			}
			else
			{
				sMsg = "The length of message should not exceed 160 characters.";
			}
			return bRet;
		}

		/// <summary>
		/// Unlike SendMessage, the text is neither trimmed nor length-checked, and the date and
		/// time are forwarded as given. Null arguments return false and leave sMsg unchanged.
		/// </summary>
		public bool ScheduleMessage( string sAccount, string sAccountPassword, string sTo, string sText, string sDeliveryDate, 
			string sDeliveryTime, ref string sMsg )
		{
			if( sAccount == null || sAccountPassword == null 
				|| sTo == null || sText == null || sDeliveryDate == null || sDeliveryTime == null )
			{
				return false;
			}
			string	sNewWebRequest	= String.Format(
				sScheduleWebRequest, Uri.EscapeDataString( sAccount ), Uri.EscapeDataString( sAccountPassword ),
				Uri.EscapeDataString( sTo ), Uri.EscapeDataString( sText ), Uri.EscapeDataString( sDeliveryDate ),
				Uri.EscapeDataString( sDeliveryTime ) );
			Object	oMsgID;
			return SendRequest( sNewWebRequest, ref sMsg, out oMsgID, true );
		}

		public double GetBalance( string sAccount, string sAccountPassword, ref string sMsg )
		{
			// Blank or null credentials throw instead of returning a failure value.
			if( sAccount == null || sAccountPassword == null || sAccount.Trim().Length==0 || sAccountPassword.Trim().Length==0 )
			{
				throw new ArgumentNullException("Either account name or account password is null.");
			}
			string sNewWebRequest	= String.Format( sBalanceWebRequest, Uri.EscapeDataString( sAccount.Trim() ),
				Uri.EscapeDataString( sAccountPassword.Trim() ) );
			Object oBalance;
			// The returned flag is ignored. Only whether a balance object came back decides the
			// result, so an unparsable balance or a failed request yields -1.
			SendRequest( sNewWebRequest, ref sMsg, out oBalance, false );			
			if( oBalance == null )
			{
				return -1;
			}
			else
			{
				return (double) oBalance;
			}
		}

		public string	GetMessageIDs()
		{
			// Case-insensitive search for a fixed marker in the stored reply. When the marker is
			// found, a notice text is returned instead of the reply.
			if( _sWebPage.ToLower().IndexOf( "clickatell" ) > -1 )
			{
				return "Potential problem in SymeLia's gateway, Please send a notice to support@symelia.example immediately.Thanks.";
			}
			else
			{
				return _sWebPage;
			}
		}

		public string GetMessageStatus( string sAccount, string sAccountPassword, string sMsgID, ref string sMsg )
		{
			// Returns null for missing arguments, a blank ID, a failed request, or a successful
			// reply that carried no result value.
			if( sAccount != null && sAccountPassword != null && sMsgID != null && sMsgID.Trim().Length > 0 )
			{
				string sNewWebRequest	= String.Format( sMsgStatusWebRequest, Uri.EscapeDataString( sAccount ),
					Uri.EscapeDataString( sAccountPassword ), Uri.EscapeDataString( sMsgID ) );
				Object oMsgStatus;
				if( SendRequest( sNewWebRequest, ref sMsg, out oMsgStatus, false ) )
				{
					if( oMsgStatus != null )
					{
						// Each '+' in the status becomes a space, so "Delivered+to+phone" reads
						// "Delivered to phone".
						return ((string) oMsgStatus).Replace( '+', ' ' );
					}
				}
				else
				{
					return null;
				}
			}
			return null;
		}

		public double GetMessageCharge( string sAccount, string sAccountPassword, string sMsgID, ref string sMsg )
		{
			// Stays -1 for invalid arguments, failed requests and values that fail to convert.
			double dblRet = -1;
			if( sAccount != null && sAccountPassword != null && sMsgID != null && sMsgID.Trim().Length > 0 )
			{
				string sNewWebRequest	= String.Format( sMsgChargeWebRequest, Uri.EscapeDataString( sAccount ),
					Uri.EscapeDataString( sAccountPassword ), Uri.EscapeDataString( sMsgID ) );
				Object oMsgCharge;
				if( SendRequest( sNewWebRequest, ref sMsg, out oMsgCharge, false ) )
				{
					try
					{
						// The invariant culture makes "0.05" parse as 0.05 whatever the machine's
						// decimal separator is.
						dblRet = Convert.ToDouble( oMsgCharge, System.Globalization.CultureInfo.InvariantCulture );
					}
					catch
					{
						sMsg = "Unable to typecast. Please contact SymeLia at support@symelia.example to have this problem fixed immediately.Thanks.";
					}
				}
			}

			return dblRet;
		}


		/*******************************************************/
		/********** P R I V A T E    M E T H O D S *************/
		/*******************************************************/

		private bool SendRequest( string sUrl2Send, ref string sMsg, out Object oResult, bool bSendMsg )
		{
			oResult = null;
			if( sUrl2Send == null || sUrl2Send.Trim().Length==0 )
			{
				return false;
			}
			HttpWebRequest		HttpWReq	= (HttpWebRequest) WebRequest.Create( sUrl2Send );
			HttpWebResponse		HttpWResp	= null;
			StreamReader		readStream	= null;
			

			try
			{
				// A fresh cookie container is needed so the response's Set-Cookie values are
				// captured. They are read back below for the request URI.
				HttpWReq.CookieContainer	= new CookieContainer();

				// GetResponse throws WebException for error status codes and network failures,
				// which the catch blocks below handle.
				HttpWResp	= HttpWReq.GetResponse() as HttpWebResponse;

				CookieCollection cookies	= HttpWReq.CookieContainer.GetCookies( HttpWReq.RequestUri );

				readStream					= new StreamReader(
					HttpWResp.GetResponseStream(), System.Text.Encoding.UTF8 );


				string sPageContent			= readStream.ReadToEnd();

				if( bSendMsg )
				{
					// Only send and schedule calls overwrite the stored reply, so status, charge
					// and balance lookups leave it intact.
					_sWebPage					= sPageContent;
				}

				// Cookie names are checked in a fixed order and the first one present decides the
				// outcome. For example, a reply with both Status and Balance is treated as a send
				// result.
				if( cookies != null )
				{

				if( cookies["Status"] != null ) // This is the response for sending message.
				{
					string sStatus	= cookies["Status"].Value;
					switch( sStatus.Trim().ToUpper() )
					{
						case  sMsgSent:
							sMsg = "Message was submitted to SymeLia Gateway to multicast. Please check the status of messages frequently to learn about final delivery status.";
							return true;
						default:
							sMsg = "Failure in delivering message to SymeLia Gateway.";
							return false;
					}
				}
				else if( cookies["Balance"] != null )
				{
					try
					{
						// If parsing fails, the method returns false and oResult stays null.
						oResult	= Double.Parse( cookies["Balance"].Value, System.Globalization.CultureInfo.InvariantCulture );
					}
					catch
					{
						return false;
					}
					return true;
				}
				else if( cookies["MsgID"] != null )
				{
					oResult	= cookies["MsgID"].Value;
					return true;
				}
				else if( cookies["MsgStatus"] != null )
				{
					oResult	= cookies["MsgStatus"].Value;
					return true;

				}
				else if( cookies["MsgCharge"] != null )
				{
					oResult	= cookies["MsgCharge"].Value;
					return true;
				}
				else if( cookies["Permit"] != null )
				{
					// Only the NotAuthenticated value replaces sMsg. Any other Permit value keeps
					// the caller's text but still reports failure.
					sMsg		= cookies["Permit"].Value == "NotAuthenticated"
									? "Login information to Gateway is incorrect."
									: sMsg;
					return false;
				}

				}
				else
				{
					sMsg = "Failure in employing API. Please report this problem to SymeLia to have it fixed.";
					return false;
				}

			}
			catch( WebException e )
			{
				// Network and stream errors report their exception message through sMsg instead of
				// propagating.
				sMsg	= e.Message;
				return false;
			}
			catch( IOException ex )
			{
				sMsg	= ex.Message;
				return false;
			}
			finally
			{
				// Close object streams
				if (HttpWResp != null)
				{
					// Runs on every path, including the early returns inside the try block, so the
					// response and reader are closed either way.
					HttpWResp.Close();
				}
				if (readStream != null)
				{
					readStream.Close();
				}
			}
			// Reached only when cookies exist but none of the checked names is present. This
			// counts as success with a null result.
			return true;
		}
	}
}
