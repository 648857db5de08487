/*
 * Builds a one-line label for the date range fixed at construction. It leaves out the start year
 * when both dates share a year, and leaves out the end month when both share a month name. One
 * StringBuilder is reused and cleared on every call.
 */
using UnityEngine;
using System;
using System.Text;

namespace Alnovio.PossibleGame
{
	public class DateTimeUtility 
	{
		private DateTime startDate;
		private DateTime endDate;
		private StringBuilder stringBuilder;
		
		public DateTimeUtility(DateTime start, DateTime end)
		{
			startDate = start;
			endDate = end;
			
			stringBuilder = new StringBuilder();
		}
		
		private bool isSameMonth()
		{
			// Only the month name is compared, so the same month in two different years counts as
			// the same month.
			if(startDate.ToString("MMMM") == endDate.ToString("MMMM"))
			{ L.debug( "SAME MONTH"); return true; }
			
			L.debug("NOT SAME MONTH");
			return false;
		}
		
		private bool isSameYear()
		{
			if(startDate.ToString("yyyy") == endDate.ToString("yyyy"))
			{	return true; }
			
			return false;
		}
		
		/// <summary>
		/// For the 30th of one month to the 5th of the next, both in one year, this gives "January
		/// 30 - February 05 YYYY ", with a trailing space.
		/// </summary>
		public string getWeeklyRange()
		{
			// Setting Length to 0 clears any text left over from an earlier call.
			stringBuilder.Length = 0;
			stringBuilder.Append( startDate.ToString("MMMM")+" ");
			stringBuilder.Append( startDate.ToString("dd") +" ");
			
			if(!isSameYear())
			{	
				stringBuilder.Append( startDate.ToString("yyyy") +" ");
			}
			
			stringBuilder.Append("- ");
		
			if(!isSameMonth())
			{ 
				stringBuilder.Append( endDate.ToString("MMMM") + " ");
			}
				
			stringBuilder.Append( endDate.ToString("dd")+" "); 
			stringBuilder.Append( endDate.ToString("yyyy")+" ");
			
			return stringBuilder.ToString();
		}

	}
}
