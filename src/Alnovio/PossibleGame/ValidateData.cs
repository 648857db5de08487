/*
 * Wraps one form's fields in a dictionary and checks them in a fixed order by ValidationType. It
 * returns the first failing message, or builds a User when every check passes. Each constructor
 * fills only the keys its form has, and the type decides which checks run. That is why Login never
 * checks address and Update never checks email.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Alnovio.PossibleGame
{
	/// <summary>
	/// Checks the registration, login and edit-profile forms. The first bad field shows its message
	/// and gives no User.
	/// </summary>
	public class ValidateData {

		static readonly string[] REGIONS = { "NCR", "Luzon", "Visayas", "Mindanao" };
		/// <summary>
		/// The caller's dictionary is kept by reference, so later changes to it show up in the
		/// checks.
		/// </summary>
		Dictionary<string, string> data;

		public ValidateData(Dictionary<string, string> regData) {
			data = regData;
		}

		public ValidateData(string mobile, string email) {
			data = new Dictionary<string, string> { { "mobile", mobile }, { "email", email } };
		}

		public ValidateData(string address, string mobile, string region) {
			data = new Dictionary<string, string> { { "address", address }, { "mobile", mobile }, { "region", region } };
		}

		public User getValidUser(ValidationType type) {
			string error = firstError(type);
			if (error != null) {
				UIManagerGameScene.instance.displayPopupMessage(error);
				UIManagerGameScene.instance.showProgressBar(string.Empty, false);
				return null;
			}
			User user = new User();
			user.firstname = get("firstname");
			user.middlename = get("middlename");
			user.lastname = get("lastname");
			user.gender = get("gender");
			user.email = get("email");
			user.mobile = get("mobile");
			user.address = get("address");
			user.region = get("region");
			// tac keeps the raw text; Registration passes only when it is exactly "True", the text
			// bool.ToString gives.
			user.tac = get("terms_and_condition");
			user.year = get("year");
			user.month = get("month");
			user.day = get("day");
			return user;
		}

		private string firstError(ValidationType type) {
			if (type == ValidationType.Registration) {
				if (get("firstname").Trim().Length == 0) return "Please enter your first name.";
				if (get("lastname").Trim().Length == 0) return "Please enter your last name.";
				if (get("gender").Equals("Select gender")) return "Please select your gender.";
				DateTime birthday;
				// "yyyy-M-d" accepts both "1990-3-7" and "1990-03-07", but rejects "07/03/1990"
				// and any time part.
				if (!DateTime.TryParseExact(get("birthday"), "yyyy-M-d", CultureInfo.InvariantCulture, DateTimeStyles.None, out birthday))
					return "Please enter a valid birthday.";
			}
			// Address and region apply to Registration and Update.
			if (type != ValidationType.Login) {
				if (get("address").Trim().Length == 0) return "Please enter your address.";
				// The region must match a REGIONS name exactly, case included, so a placeholder
				// such as "Select Area" fails here.
				if (Array.IndexOf(REGIONS, get("region")) < 0) return "Please select your area.";
			}
			// In .NET, \d matches any Unicode decimal digit, not only 0–9. Eleven digits pass and
			// ten fail.
			if (!Regex.IsMatch(get("mobile"), @"^\d{11}$")) return "Please enter a valid 11-digit mobile number.";
			if (type != ValidationType.Update && !Regex.IsMatch(get("email"), @"^[^@\s]+@[^@\s]+\.[^@\s]+$"))
				return "Please enter a valid email address.";
			if (type == ValidationType.Registration && !get("terms_and_condition").Equals("True"))
				return "Please agree to the terms and conditions.";
			return null;
		}

		private string get(string key) {
			string value;
			// A missing key and a null value both read as "", so every check and every User field
			// gets a non-null string.
			return data.TryGetValue(key, out value) && value != null ? value : string.Empty;
		}

		/// <summary>
		/// The stored region's place in the edit-profile list.
		/// </summary>
		public static int getRegionIndex() {
			return getRegionIndex(UserPrefs.Region);
		}

		/// <summary>
		/// NCR 0, Luzon 1, Visayas 2, Mindanao 3; any other name (such as "Select Area") 0.
		/// </summary>
		public static int getRegionIndex(string region) {
			int index = Array.IndexOf(REGIONS, region);
			return index < 0 ? 0 : index;
		}
	}
}
