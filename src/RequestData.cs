/*
 * Holds one request's id and message, plus the ids and names of its sender and recipient.
 */
using UnityEngine;

public class RequestData {
	public string id;
	public string message; 
	public string fromId;
	public string fromName;
	public string toId;
	public string toName;
}
