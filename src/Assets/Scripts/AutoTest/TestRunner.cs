/*
 * Runs the BaseTest children of this object one after another, or only the child named
 * OnlyRunTest. Nothing happens until the post-level-load event sets mIsRunning; after that, each
 * frame advances the current test by one status step, so SetUp, Run and the first OnUpdate fall on
 * separate frames. While the runner is enabled, any warning, error, assert or exception logged
 * anywhere fails the current test.
 */
using Assets.Scripts.Service;
using Assets.Scripts.Service.Events;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Assets.Scripts.AutoTest
{
  public class TestRunner : MonoBehaviour, IGlobalEventHandler, IEventSystemHandler
  {
    public string OnlyRunTest;
    public bool StopOnFailure = true;
    public bool Loop;
    private BaseTest[] mTests;
    private int mCurrentTestIndex;
    private BaseTest mCurrentTest;
    private float mCurrentTestStartTime;
    private bool mIsRunning;

    private void OnEnable() => Application.logMessageReceived += new Application.LogCallback(this.HandleLog);

    private void OnDisable() => Application.logMessageReceived -= new Application.LogCallback(this.HandleLog);

    private void HandleLog(string logString, string stackTrace, LogType type)
    {
      if (type == LogType.Log || (Object) this.mCurrentTest == (Object) null)
        return;
      this.mCurrentTest.OnErrorLog(logString, stackTrace, type);
    }

    private void Start()
    {
      if (!string.IsNullOrEmpty(this.OnlyRunTest))
      {
        this.mTests = new BaseTest[1];
        this.mTests[0] = this.transform.Find(this.OnlyRunTest).GetComponent<BaseTest>();
      }
      else
        this.mTests = this.GetComponentsInChildren<BaseTest>();
      if (this.mTests.Length > 0)
      {
        this.mCurrentTest = this.mTests[0];
        // The timer starts when a test becomes current, so its timeout also covers setup.
        this.mCurrentTestStartTime = Time.unscaledTime;
      }
      Services.EventsManager.AddListener(GlobalEventType.kPostLevelLoadComplete, this.gameObject, 0);
    }

    private void Update()
    {
      if (!this.mIsRunning)
        return;
      switch (this.mCurrentTest.Status)
      {
        case TestStatus.NotStarted:
          Debug.Log((object) ("Starting Test " + this.mCurrentTest.name + ": " + this.mCurrentTest.TestDescription));
          this.mCurrentTest.SetUp();
          break;
        case TestStatus.SettingUp:
          this.mCurrentTest.Run();
          break;
        case TestStatus.Running:
          this.mCurrentTest.OnUpdate();
          // A test that became current at 10 s with TimeOutInSeconds 60 times out on the first
          // Running frame after 70 s of unscaled time.
          if ((double) this.mCurrentTestStartTime + (double) this.mCurrentTest.TimeOutInSeconds >= (double) Time.unscaledTime)
            break;
          this.mCurrentTest.OnTimeOut();
          break;
        case TestStatus.Done:
          if (this.mCurrentTest.IsSuccess)
          {
            float num = Time.unscaledTime - this.mCurrentTestStartTime;
            Debug.Log((object) ("Test " + this.mCurrentTest.name + " completed successfully in " + num.ToString() + " seconds: " + this.mCurrentTest.DoneReason));
            this.mCurrentTest.TearDown();
            break;
          }
          Debug.LogError((object) ("Test " + this.mCurrentTest.name + " has failed because " + this.mCurrentTest.DoneReason));
          // With StopOnFailure the run halts without TearDown, so the failed test's objects stay
          // in the scene.
          if (this.StopOnFailure)
          {
            this.mIsRunning = false;
            break;
          }
          this.mCurrentTest.TearDown();
          break;
        case TestStatus.Exited:
          ++this.mCurrentTestIndex;
          if (this.mCurrentTestIndex >= this.mTests.Length)
          {
            // Looping resets every test to NotStarted and restarts from the first one; without
            // Loop the run ends here.
            if (this.Loop)
            {
              this.mCurrentTestIndex = 0;
              this.mCurrentTest = this.mTests[this.mCurrentTestIndex];
              this.mCurrentTestStartTime = Time.unscaledTime;
              foreach (BaseTest mTest in this.mTests)
                mTest.Reset();
              break;
            }
            Debug.Log((object) "Finished Running All Tests");
            this.mIsRunning = false;
            break;
          }
          this.mCurrentTest = this.mTests[this.mCurrentTestIndex];
          this.mCurrentTestStartTime = Time.unscaledTime;
          break;
        // TearDown finishes synchronously and leaves the test in Exited, so this status is
        // normally not seen here.
        case TestStatus.TearingDown:
          break;
        default:
          Debug.LogError((object) ("Unhandled teststatus " + this.mCurrentTest.Status.ToString()));
          break;
      }
    }

    public void OnEvent(GlobalEventType eventType, BaseEventData eventData) => this.mIsRunning = true;
  }
}
