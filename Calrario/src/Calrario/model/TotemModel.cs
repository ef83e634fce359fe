/*
 * Property bag marked obsolete for one totem, with result flags, image path, chip value, minimum
 * level and creation text, and no parsing of its own.
 */
using System;
using Velleza;
   
namespace Calrario.Model
{
	[System.Obsolete("Haxe canvasta kullaniliyor")]
	public class TotemModel
	{ 
		public bool Success {get;set;}
		public string ErrorCode { get; set; }
		public string ErrorMessage {get;set;}
      	   
		public int TotemId {get;set;}
		public string Path {get;set;}
		public long Chip {get;set;}
		public int MinLevelId {get;set;}
		public string Created {get;set;}
	}
} 
