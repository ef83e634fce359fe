/*
 * Reads a friend count and a comma-separated id string; FriendIdsList splits that string into a
 * new array on every read.
 */
using System;
using Velleza;

namespace Calrario.Model
{
	public class MergeFbFriendsModel : JsonModel
	{
		public int FriendCount;
		public string? FriendIds;

		public string[] FriendIdsList { get => FriendIds!.Split(","); }

		public override void Deserialize(object json)
		{
			base.Deserialize(json);
			FriendCount = json.ToInt("count");
			FriendIds = json.ToString("ids");
		}
	}
}
