using System.Collections.Generic;
using Assets.Scripts.Service;
using Assets.Scripts.Service.Persistence;
using UnityEngine;
using Assets.Scripts.Service.DateTime;
namespace Assets.Scripts.Components.Grouping
{
	/// <summary>
	/// Flock that wanders in a defined box around a center position
	/// </summary>
	[DisallowMultipleComponent]
	public class FlockTrackerComponent : MonoBehaviour, IPersistable
	{
		//Public Variables
		public Vector3 StartingRoamCenter = Vector3.zero;
		//Persisted variables
		[PersistedField]
		private Vector3 mCurrentRoamCenter;

		//Non Persisted variables
		private List<FlockMemberComponent> mFlock = new List<FlockMemberComponent>();

		//Symmetric around self
		public float WanderRectWidth = 25.0f;   //X Axis
		public float WanderRectLength = 25.0f;  //Z axis
		public float WanderRectHeight = -1.0f;  //Y axis

		[Tooltip("Forces all children to change waypoints when this roam center changes. Delay of -1 = no change")]
		public float UpdateFlockDelayOnRoamCenterChange = -1.0f; //-1 to not have a random change

		// Chance to move flock every hours
		public float FlockChangeCenterHoursMin = 0.2f;
		public float FlockChangeCenterHoursMax = 0.5f;
		[PersistedField]
		private PersistedAlarmHandle mChangeCenterAlarm = null;


		/// <summary>
		/// Number of flock members
		/// </summary>
		public int NumMembers
		{
			get { return mFlock.Count; }
		}

		public Vector3 RoamCenter
		{
			get { return mCurrentRoamCenter; }
		}

		// Persistence Method
		private void Restore()
		{
			if (mChangeCenterAlarm != null)
			{
				mChangeCenterAlarm.Restore(gameObject, ChangeRoamCenter);
			}
		}


		private void Start()
		{
			if (mChangeCenterAlarm == null)
			{
				mCurrentRoamCenter = transform.position + StartingRoamCenter;
				mChangeCenterAlarm = new PersistedAlarmHandle(Services.AlarmService.AddAlarm(gameObject, "Flock chance center",
					Random.Range(FlockChangeCenterHoursMin, FlockChangeCenterHoursMax), ChangeRoamCenter));
			}
		}

		private void OnDestroy()
		{
			if (mChangeCenterAlarm != null)
			{
				mChangeCenterAlarm.CancelAlarm();
				mChangeCenterAlarm = null;
			}
		}

		/// <summary>
		/// Add the giving game object to this flock
		/// </summary>
		public void AddToFlock(FlockMemberComponent child)
		{
			// check to make sure we aren't already added
			if (!mFlock.Contains(child))
			{
				child.SetFlock(this);
				mFlock.Add(child);
			}
		}
		/// <summary>
		/// Remove the giving game object from this flock
		/// </summary>
		public void RemoveFromFlock(FlockMemberComponent child)
		{
			if (child != null)
				child.SetFlock(null);
			mFlock.Remove(child);
		}

		//Change center of flock.
		public void ChangeRoamCenter()
		{
			if (mChangeCenterAlarm != null)
			{
				mChangeCenterAlarm.CancelAlarm();
				mChangeCenterAlarm = null;
			}

			// reschedule again
			mChangeCenterAlarm = new PersistedAlarmHandle(Services.AlarmService.AddAlarm(gameObject, "Flock chance center",
				Random.Range(FlockChangeCenterHoursMin, FlockChangeCenterHoursMax), ChangeRoamCenter));

			Vector3 newCenter = GetRandomPointInRect() + transform.position;
			mCurrentRoamCenter = newCenter;

			if (UpdateFlockDelayOnRoamCenterChange > 0.0f)
			{
				//Force update
				foreach (FlockMemberComponent child in mFlock)
				{
					child.Wander(Random.value * UpdateFlockDelayOnRoamCenterChange);
				}
			}
		}

		/// <summary>
		/// Randomly selected point using wander settings
		/// </summary>
		public Vector3 GetRandomPointInRect()
		{
			float randomX = Random.Range(-WanderRectWidth, WanderRectWidth);
			float randomY = Random.Range(-WanderRectHeight, WanderRectHeight);
			float randomZ = Random.Range(-WanderRectLength, WanderRectLength);

			return new Vector3(randomX, randomY, randomZ);
		}

		public void OnDrawGizmos()
		{
			// always update center on edit
			if (!Application.isPlaying)
			{
				// editor change update
				if (mCurrentRoamCenter != transform.position + StartingRoamCenter)
				{
					mCurrentRoamCenter = transform.position + StartingRoamCenter;
				}
			}

			// debug view
			Gizmos.color = Color.cyan;
			Gizmos.DrawWireCube(transform.position, new Vector3(WanderRectWidth * 2, WanderRectHeight * 2, WanderRectLength * 2));

		}
	}
}
