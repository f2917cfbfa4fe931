/*
 * Keeps a persisted list of conversation topics, at most one per topic definition, each with a
 * cooldown in game ticks. Using a topic either drops it or moves it to the end of the list with a
 * new cooldown, so lookups by index cycle through topics and skip those still cooling down.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Assets.Scripts.Components.Socialization;
using Assets.Scripts.Service;
using Assets.Scripts.Service.Persistence;
using UnityEngine;

namespace Assets.Scripts.Components
{
	[DisallowMultipleComponent]
	public class SocializationComponent : MonoBehaviour, IPersistable
	{
		[PersistedField]
		private List<SocialTopic> mTopics = new List<SocialTopic>();

		//--------------------------
		//  API
		//--------------------------

		public void AddTopic(SocialTopic topic)
		{
			// Duplicates are judged by definition, not by instance, so a second topic with an
			// existing definition is ignored.
			bool topicExist = mTopics.Find(x => x.Definition.Equals(topic.Definition)) != null;
			if (topicExist) return;

			mTopics.Add(topic);
		}

		public void AddTopic(SocialTopicDefinition topicDef)
		{
			bool topicExist = mTopics.Find(x => x.Definition.Equals(topicDef)) != null;
			if(topicExist)
				return;

			var newTopic = new SocialTopic(topicDef);
			mTopics.Add(newTopic);
		}

		public void RemoveTopic(SocialTopicDefinition topic)
		{
			mTopics.RemoveAll(x => x.Definition.Equals(topic));
		}

		public void OnTopicUsed(SocialTopic topic)
		{
			if(mTopics.Remove(topic))
			{
				if (!topic.Definition.RemoveAfterUse)
				{
					mTopics.Add(topic);
					// Re-adding moves the topic to the end of the list. One hour counts as
					// 3,600,000 ticks, e.g. a 2-hour cooldown ends 7,200,000 ticks from now.
					topic.mCooldownTimeStamp = Services.DateTime.GameTicksElapsed + (long) ( 3600000f * topic.Definition.CooldownInHours );
				}
			}
		}

		public SocialTopic GetTopicAtIndex(int index)
		{ 
			if(mTopics.Count <= index)
				return null;

			var topic = mTopics[index];

			// A topic in cooldown gives null, just like an index past the end.
			if (topic.mCooldownTimeStamp > Services.DateTime.GameTicksElapsed)
				return null;

			return topic;
		}

		//--------------------------
		//  Structs
		//--------------------------

		[PersistedClass]
		public class SocialTopic
		{
			public Guid Target;
			protected TuningDefinitionRef mDefinitionRef;
			public SocialTopicDefinition Definition => mDefinitionRef.GetTuning<SocialTopicDefinition>();

			/// <summary>
			/// -1 means never used, so a new topic is available at once.
			/// </summary>
			public long mCooldownTimeStamp = -1; // in game ticks

			public SocialTopic(SocialTopicDefinition def)
			{
				mDefinitionRef = new TuningDefinitionRef(def);
				Target = Guid.Empty;
			}
		}
	}
}
