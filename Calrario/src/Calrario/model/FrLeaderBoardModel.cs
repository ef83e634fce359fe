/*
 * Plain property bag for one leaderboard entry with result and error fields; it has no Deserialize
 * override of its own and carries an Obsolete attribute.
 */
using System;
  
namespace Calrario.Model
{
	[System.Obsolete("Haxe clientta kullaniliyor")]
	public class FrLeaderBoardModel
	{
		public bool Success {get;set;}
		public string ErrorCode { get; set; }
		public string ErrorMessage {get;set;}
      	 
		public long PlayerId { get; set; }
		public long FacebookId { get; set; }
		public string Nick { get; set; }
		public long AvatarId { get; set; } 
		public long Money {get;set;}
		public int RankId {get;set;}
	}
}
