using System;
using System.Collections.Generic;
using Assets.Scripts.Components.Tuning;
using UnityEngine;
using Assets.Scripts.HelperClasses;
using System.ComponentModel;
using static Utils;

namespace Assets.Scripts.Service.Persistence
{
	/// <summary>
	/// Save file meta data class.
	/// For feature level progress tracking, there needs to be a way to track specific individualized metrics of the game.
	/// (This will be used for levels).
	/// </summary>
	[PersistedClass]
	public class SaveFileMetaData : IComparable
	{
		/// <summary>
		/// Default save folder name, this will be our initial folder name.
		/// </summary>
		public string FolderName = kDefaultSaveFolderName;

		public const string kDefaultSaveFolderName = "autosave";
		
		/// <summary>
		/// Our save version. Increment this number every time we need to.
		/// </summary>
		public int SaveVersion = kCurrentSaveVersion;

		/// <summary>
		/// Current save version and the oldest save version that can still be loaded.
		/// </summary>
		public const int kCurrentSaveVersion = 7;
		public const int kMinSupportedSaveVersion = 7;
		
		public string CurrentlyActiveLevelName;
		
		public IEnumerable<LevelMetaData> LevelMetaData { get { return mLevelMetaData; } }

		/// <summary>
		/// This used to be InActiveLevelName, which means it's only set on
		/// level restart or quit.
		/// </summary>
		public string RestartLevelName;

		/// <summary>
		/// Whether a given level is existing in the level history.
		/// </summary>
		/// <returns><c>true</c> if this level is new</returns>
		public bool IsLevelNewlyAvailable(string levelName)
		{
			if (mLevelHistory == null)
			{
				mLevelHistory = new Dictionary<string, bool>();
				UpdateLevelHistory();
			}

			bool hasPlayed = false;
			if (!mLevelHistory.TryGetValue(levelName, out hasPlayed))
			{
				// this level doesn't even exist in the current build version.
				return true;
			}

			return !hasPlayed;
		}
		
		public string UserEnteredName = "Level Select";
		public string ScreenshotPath;
		public long TimeStamp;
		public string BuildVersion;

		 [DefaultValue(GameDifficulty.Easy)]
		 public GameDifficulty Difficulty = GameDifficulty.Easy;

		/// <summary>
		/// Save the mode so we know which game mode was played.
		/// </summary>
		[DefaultValue(GameMode.Campaign)]
		public GameMode Mode = GameMode.Campaign;

		/// <summary>
		/// Gets the difficulty string.
		/// </summary>
		/// <returns>The difficulty string.</returns>
		public string GetDifficultyString()
		{
			switch (this.Difficulty)
			{
			case GameDifficulty.Easy:
				return "Easy";
			case GameDifficulty.Normal:
				return "Normal";
			case GameDifficulty.Hard:
				return "Hard";
			default:
				return "Unrecognized";
			}
		}
		
		[NotPersisted]
		private Dictionary<string, bool> mLevelHistory;
		
		[NotPersisted]
		private Sprite mScreenShot;
		public const int kMaxScreenShotSize = 1024;
		
		public void UpdateLevelHistory()
		{
			foreach(LevelMetaData metaData in mLevelMetaData)
			{
				mLevelHistory[metaData.LevelName] = metaData.TotalPlayTime > 0;
			}
		}
		
		public int CompareTo(object obj)
		{
			SaveFileMetaData other = obj as SaveFileMetaData;
			if (other == null) {
				return 0;
			}
			
			return other.TimeStamp.CompareTo(this.TimeStamp);
		}
		
		/// <summary>
		/// Copies the screen shot to this object from the passed in object.
		/// </summary>
		/// <param name="other">Other.</param>
		public void CopyScreenShot(SaveFileMetaData other)
		{
			mScreenShot = other.mScreenShot;
		}
		
		/// <summary>
		/// Called when this save was deleted.
		/// Note this removes the screenshot from memory because it could be large.
		/// </summary>
		public void OnDeleted()
		{
			if (mScreenShot != null)
			{
				GameObject.DestroyImmediate(mScreenShot);
				mScreenShot = null;
			}
		}
		
		public Sprite GetScreenShot()
		{
			if (mScreenShot == null)
			{
				string filePath = Constants.GetFullSaveGameDirectoryPath () + "/" + FolderName + "/screenshot.png";
				mScreenShot = ImageUtils.LoadSprite(filePath);
				
				// check if the image is too big
				if (mScreenShot != null)
				{
					if (mScreenShot.texture.width > kMaxScreenShotSize || mScreenShot.texture.height > kMaxScreenShotSize)
					{
						float scale = (float)mScreenShot.texture.height / (float)mScreenShot.texture.width;
						int newHeight = (int)(kMaxScreenShotSize * scale);
						
						// if the new height is too high, clamp it
						if (newHeight > kMaxScreenShotSize)
						{
							newHeight = kMaxScreenShotSize;
						}
						
						Texture2D resizedScreenShot = ImageUtils.ScaleTexture(mScreenShot.texture, kMaxScreenShotSize, newHeight);
						ImageUtils.WriteImageToFile(resizedScreenShot, filePath);
						Debug.Log("Resizing screenshot: " + filePath);
						
						GameObject.DestroyImmediate(resizedScreenShot);
					}
				}
			}

			return mScreenShot;
		}

		/// <summary>
		/// Removes the level meta data.
		/// </summary>
		/// <param name="levelName">Level name.</param>
		public void RemoveLevelMetaData(string levelName)
		{
			LevelMetaData metaData = mLevelMetaData.Find(x => x.LevelName.Equals(levelName));
			
			if (metaData != null)
			{
				mLevelMetaData.Remove (metaData);
			}
		}

		/// <summary>
		/// Gets the level meta data.
		/// </summary>
		/// <returns>The level meta data.</returns>
		/// <param name="levelName">Level name.</param>
		/// <param name="addIfNoneExists">If set to <c>true</c> a new entry is added when none exists.</param>
		public LevelMetaData GetLevelMetaData(string levelName, bool addIfNoneExists = false)
		{
			foreach (LevelMetaData metaData in mLevelMetaData)
			{
				if (metaData.LevelName.Equals(levelName))
				{
					return metaData;
				}
			}

			if (addIfNoneExists)
			{
				// no level data present, so lets add a meta data.
				LevelMetaData metaData = new LevelMetaData();
				metaData.LevelName = levelName;
				mLevelMetaData.Add(metaData);
				
				return metaData;
			}

			return null;
		}
		
		private List<LevelMetaData> mLevelMetaData = new List<LevelMetaData>();
	}
}
