using Assets.Scripts.Components.CharacterDescription;
using System;
namespace Assets.Scripts.Service.Persistence
{
	[PersistedClass]
	public class SerializedLibraryCharacter
	{
		[NotPersisted]
		public string FilePath;

		// unique id of the character
		public Guid GuidId;

		// the name of the character
		public string FullName;

		// the gender of the character
		public bool IsFemale;

		// a simple description of the character
		public string Description;

		// the timestamp that this character was last saved
		public long TimeStamp;

		/// <summary>
		/// The portrait thumbnail. Do not use the uncompressed version! :)
		/// </summary>
		public byte[] PortraitThumbnailBytes;
        
        /// <summary>
        /// The simple description.
        /// This is the only thing we actually persist now!
        /// </summary>
        /// <value>The simple description.</value>
        public SimpleCharacterDescription SimpleDescription;
	}
}
