/*
 * Dispatches on args[0] to one Api call, passing the arguments that follow in order and printing
 * its result. After send and schedule, it also prints GetMessageIDs from the same Api instance.
 * The text filled in through sMsg is printed last.
 */
using System;

namespace SymeLiaExample
{
	/// <summary>
	/// Runs one action of the SymeLia API: ACTION USER PASSWORD [ARGS].
	/// </summary>
	public class Program
	{
		public static void Main( string[] args )
		{
			SymeLia.Api.Api	oApi	= new SymeLia.Api.Api();
			string			sMsg	= "";
			switch( args[0] )
			{
				case "send":
					Console.WriteLine( oApi.SendMessage( args[1], args[2], args[3], args[4], ref sMsg ) );
					Console.WriteLine( oApi.GetMessageIDs() );
					break;
				case "schedule":
					Console.WriteLine( oApi.ScheduleMessage( args[1], args[2], args[3], args[4], args[5], args[6], ref sMsg ) );
					Console.WriteLine( oApi.GetMessageIDs() );
					break;
				case "balance":
					Console.WriteLine( oApi.GetBalance( args[1], args[2], ref sMsg ) );
					break;
				case "status":
					Console.WriteLine( oApi.GetMessageStatus( args[1], args[2], args[3], ref sMsg ) );
					break;
				case "charge":
					Console.WriteLine( oApi.GetMessageCharge( args[1], args[2], args[3], ref sMsg ) );
					break;
			}
			// An unrecognised action skips every case, so only the empty starting text is printed.
			Console.WriteLine( sMsg );
		}
	}
}
