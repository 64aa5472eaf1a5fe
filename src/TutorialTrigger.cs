/*
 * Starts a tutorial step when the object named ThirdPersonController enters the trigger, at most
 * once until reactivateTrigger is called. Jump1 and LongJump steps also place a trajectory prefab
 * near the trigger at start, hide it by zeroing a shader alpha, and fade it back in when
 * triggered. The other steps only call their matching main loop method. Every triggering
 * deactivates the trigger object.
 */
using UnityEngine;
using DG.Tweening;

public class TutorialTrigger : MonoBehaviour {

	public GestureTutorialUI.TutoType tutorial;
	/// <summary>
	/// Makes OnTriggerEnter act only once. reactivateTrigger clears it.
	/// </summary>
	private bool asTriggedPlayer=false;
	public Transform relatedObject;
	public GameObject trajectory;
	private float trajectoryDelay=0f;
	private float finalAlpha;

    private static readonly string thirdPersonName = "ThirdPersonController";
    private static string alphaProperty= "Vector1_44514F82";

	void Start()
	{
		asTriggedPlayer=false;
	
		addTrajectoryIfNeeded();
	}

	void addTrajectoryIfNeeded()
	{

        Object prefabTrajectory = null;
		Vector3 trajPosition = transform.position;
		if (tutorial == GestureTutorialUI.TutoType.Jump1)
		{
            prefabTrajectory = GenericSingleton<Config>.Instance.Prefabs.prefab_Trajectory1;
            // Jump1 shifts the trajectory 10.5 units along x and fades it in after 0.9 seconds.
            // LongJump shifts it 2 units with no delay.
            trajPosition.x += 10.5f;
			trajectoryDelay=0.9f;
		}
		else if (tutorial == GestureTutorialUI.TutoType.LongJump)
		{
            prefabTrajectory = GenericSingleton<Config>.Instance.Prefabs.prefab_Trajectory2;
            trajPosition.x += 2;
			trajectoryDelay=0f;
		}
		if (prefabTrajectory)
		{
			trajPosition.y -= 1.5f;

            trajectory = Instantiate(prefabTrajectory ,trajPosition , Quaternion.Euler(new Vector3(0, 90.0f, 0))) as GameObject;
            // It is parented to the trigger's parent, so deactivating the trigger does not hide
            // the trajectory.
            trajectory.transform.parent = transform.parent;

            trajectory.Activate();
			hideTrajectory();
		}
	}

	void hideTrajectory()
	{
		if (trajectory)
		{
			var meshRenderer = trajectory.GetComponent<MeshRenderer>();
			if (meshRenderer)
			{
				Material mat = meshRenderer.material;
				// Saves the authored alpha as the fade target before zeroing it. showTrajectory
				// depends on this having run first.
				finalAlpha= mat.GetFloat(alphaProperty);
				meshRenderer.material.SetFloat(alphaProperty, 0);
			}
		}
	}

	void showTrajectory()
	{

		if (trajectory)
		{
			var meshRenderer = trajectory.GetComponent<MeshRenderer>();
			if (meshRenderer)
			{
				float duration=1f;
                Material mat = meshRenderer.material;
                mat.SetFloat(alphaProperty, 0);
                if (mat)
				{
					//the mat exist
					float curAlpha=0f;
					Sequence updateParameter = DOTween.Sequence();
					// After trajectoryDelay, tweens a local value from 0 to finalAlpha over one
					// second and writes each step into the material.
					updateParameter.AppendInterval(trajectoryDelay).AppendCallback(delegate ()
					{
						DOTween.To(() => curAlpha, (float x) => curAlpha = x, finalAlpha, duration).OnUpdate(delegate ()
						{
							mat.SetFloat(alphaProperty, curAlpha);
						});
					});
				}
			}
		}
	}

	void OnTriggerEnter(Collider other) {
		if (!asTriggedPlayer && other.name==thirdPersonName) {
			asTriggedPlayer=true;

			if (tutorial == GestureTutorialUI.TutoType.Jump1)
			{
				showTrajectory();
				GenericSingleton<MainLoop>.Instance.startTutorial(tutorial, false);
			}
			else if (tutorial == GestureTutorialUI.TutoType.Slash)
			{
				GenericSingleton<MainLoop>.Instance.startSlashTutorial();
			}
			else if (tutorial == GestureTutorialUI.TutoType.LongJump)
			{
				showTrajectory();
				GenericSingleton<MainLoop>.Instance.startLongJumpTutorial();
			}
			else if (tutorial == GestureTutorialUI.TutoType.SlashLongDistance)
			{
				GenericSingleton<MainLoop>.Instance.startSlashLongDistanceTutorial(relatedObject);
			}
			else if (tutorial == GestureTutorialUI.TutoType.EndOfTutorial)
			{
				GenericSingleton<MainLoop>.Instance.endOfAllTutorialsCallback();
			}
			
			
			gameObject.Deactivate();

		}

	}
	public void reactivateTrigger()
	{
		asTriggedPlayer=false;
		// The old trajectory is destroyed and a new one is built and hidden, so the saved alpha is
		// read again from the fresh instance.
		Destroy(trajectory);
		trajectory=null;
		addTrajectoryIfNeeded();
		gameObject.Activate();
	}
}
