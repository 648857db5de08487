/*
 * Exposes two costume slots as static properties, each reading or writing one KMPrefs string or
 * int entry under a fixed key name. The key constants and the properties work in pairs, so
 * renaming a key string changes which stored entry the matching property reads and writes.
 */
using UnityEngine;

namespace Alnovio.PossibleGame
{
	public class CostumePrefs {

		//COSTUME ONE
		public static string COSTUME_CODE_1		= "costume_code_1";
		public static string COSTUME_NAME_1 	= "costume_name_1";
		public static string COSTUME_PRICE_1 	= "costume_price_1";
		public static string COSTUME_COUNT_1	= "costume_count_1";
		public static string COSTUME_ACTIVATED_1= "costume_activated_1";
		
		public static string CostumeOneCode 
		{ 
			get{ return KMPrefs.GetString(COSTUME_CODE_1); }
			set{ KMPrefs.SetString(COSTUME_CODE_1,value); }
		}

		public static string CostumeOneName 
		{ 
			get{ return KMPrefs.GetString(COSTUME_NAME_1); }
			set{ KMPrefs.SetString(COSTUME_NAME_1,value); }
		}

		/// <summary>
		/// The price is kept as a string rather than a number, so callers must parse it before
		/// doing arithmetic.
		/// </summary>
		public static string CostumeOnePrice
		{ 
			get{ return KMPrefs.GetString(COSTUME_PRICE_1); }
			set{ KMPrefs.SetString(COSTUME_PRICE_1,value); }
		}
		
		public static int CostumeOneCount
		{ 
			get{ return KMPrefs.GetInt(COSTUME_COUNT_1); }
			set{ KMPrefs.SetInt(COSTUME_COUNT_1,value); }
		}

		/// <summary>
		/// Activated is stored as an int, not a bool; the shown code gives no meaning to particular
		/// values.
		/// </summary>
		public static int CostumeOneActivated
		{ 
			get{ return KMPrefs.GetInt(COSTUME_ACTIVATED_1); }
			set{ KMPrefs.SetInt(COSTUME_ACTIVATED_1,value); }
		}

		//COSTUME TWO
		public static string COSTUME_CODE_2		= "costume_code_2";
		public static string COSTUME_NAME_2 	= "costume_name_2";
		public static string COSTUME_PRICE_2 	= "costume_price_2";
		public static string COSTUME_COUNT_2	= "costume_count_2";
		public static string COSTUME_ACTIVATED_2= "costume_activated_2";

		public static string CostumeTwoCode 
		{ 
			get{ return KMPrefs.GetString(COSTUME_CODE_2); }
			set{ KMPrefs.SetString(COSTUME_CODE_2,value); }
		}
		
		public static string CostumeTwoName 
		{ 
			get{ return KMPrefs.GetString(COSTUME_NAME_2); }
			set{ KMPrefs.SetString(COSTUME_NAME_2,value); }
		}
		
		public static string CostumeTwoPrice
		{ 
			get{ return KMPrefs.GetString(COSTUME_PRICE_2); }
			set{ KMPrefs.SetString(COSTUME_PRICE_2,value); }
		}
		
		public static int CostumeTwoCount
		{ 
			get{ return KMPrefs.GetInt(COSTUME_COUNT_2); }
			set{ KMPrefs.SetInt(COSTUME_COUNT_2,value); }
		}

		public static int CostumeTwoActivated
		{ 
			get{ return KMPrefs.GetInt(COSTUME_ACTIVATED_2); }
			set{ KMPrefs.SetInt(COSTUME_ACTIVATED_2,value); }
		}
	}
}
