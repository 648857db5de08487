/*
 * Filters every character typed into an InputField through a character-class pattern chosen by the
 * field's GameObject name. A rejected character is returned as '\0', which Unity's InputField does
 * not insert.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Text.RegularExpressions;
using Alnovio.PossibleGame;

public class CustomText : MonoBehaviour  {

	public InputField mainInputField;
	public const string FIRSTNAME 	= "Firstname Field";
	public const string MIDDLENAME 	= "Middlename Field";
	public const string LASTNAME 	= "Lastname Field";
	public const string ADDRESS 	= "Address Field";
	
	/// <summary>
	/// Each pattern matches any character outside its allowed set. The middle name also allows '.',
	/// and the address also allows '#', '.' and ','.
	/// </summary>
	public const string FIRSTNAME_PATTERN	= "[^a-zA-Z0-9 -]";
	public const string MIDDLENAME_PATTERN	= "[^a-zA-Z0-9 .-]";
	public const string LASTNAME_PATTERN 	= "[^a-zA-Z0-9 -]";
	public const string ADDRESS_PATTERN		= "[^a-zA-Z0-9 #.,-]";
	
	void Start () {
		
		// Only the added character is checked; the current text and the insert index are ignored.
		mainInputField.onValidateInput += (input, charIndex, addedChar) => MyValidate(addedChar);
	}
	
	/// <summary>
	/// To check if a character is a valid input type
	/// </summary>
	private char MyValidate(char charToValidate)
	{
		L.debug("MyValidate()", charToValidate);
		
		// A disallowed character is matched and replaced with nothing. For example, '@' in an
		// address field becomes "" and is rejected, while 'a' stays "a" and is parsed back into a
		// char.
		string output = Regex.Replace(char.ToString(charToValidate), Pattern(), string.Empty);
		
		if (output.Length == 0)
		{	return '\0'; }
		
		return char.Parse(output);
	}
	
	private string Pattern()
	{
		switch(mainInputField.transform.name)
		{
		case FIRSTNAME:
			return FIRSTNAME_PATTERN;
		case MIDDLENAME:
			return MIDDLENAME_PATTERN;
		case LASTNAME:
			return LASTNAME_PATTERN;
		case ADDRESS:
			return ADDRESS_PATTERN;
		// Unknown field names fall back to the address pattern, which is the widest allowed set.
		default:
			return ADDRESS_PATTERN;
		}
	}	
	
	
}
