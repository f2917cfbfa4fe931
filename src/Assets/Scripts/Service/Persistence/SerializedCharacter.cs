using System;
using UnityEngine;

namespace Assets.Scripts.Service.Persistence
{
	[PersistedClass]
	public class SerializedCharacter
	{
		// unique id of the character
		public Guid GuidId;

		// if there is an id that corresponds to a premade character
		public int PremadeId;

		// the name of the character
		public string FullName;

		// the gender of the character
		public bool IsFemale;

		/// <summary>
		/// The portrait thumbnail. Do not use the uncompressed version! :)
		/// </summary>
		public byte[] PortraitThumbnailBytes;

		// the name of the last level this character was at
		public string CurrentLevelName;

		/// <summary>
		/// The description save data. This is an extension to the character that describes
		/// what this character looks like (but is optional).
		/// </summary>
		public SerializedGameObject DescriptionSaveData;
	}
}
