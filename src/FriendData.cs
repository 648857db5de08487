/*
 * Holds one friend's id, name, image URL and a Sprite for the picture.
 */
using UnityEngine;

public class FriendData {
	public string id;
	public string name;
	public string imageUrl;
	public Sprite picture;
}
