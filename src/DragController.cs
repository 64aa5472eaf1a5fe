/*
 * Turns horizontal pointer drags into instant yaw steps on Target, then a flick-scaled spin on
 * release. During a drag the main-menu flag is cleared and the menu camera and weather manager are
 * reparented under Holder; the release spin's completion restores both under the player. All
 * rotation tweens share the id "MeshRotation".
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;

public class DragController : UIPanel,  IBeginDragHandler, IDragHandler, IEndDragHandler
{
	public GameObject Target;
	public GameObject Holder;
	public float TouchRotateAmount = 10;
	Vector2 prevPos = Vector2.zero;
	Vector2 lastPos = Vector2.zero;
	public Ease RotateEase = Ease.Linear;

	public void OnBeginDrag(PointerEventData eventData){	
		// Completing, not just stopping, a running spin lets its completion callback reparent
		// under the player before the new drag reparents under Holder.
		DOTween.Kill("MeshRotation", true);
		GenericSingleton<MainLoop>.Instance.IsMainMenu = false;
		GenericSingleton<MainLoop>.Instance.menuCamera.transform.SetParent(Holder.transform);
		GenericSingleton<MainLoop>.Instance.wheatherManager.gameObject.transform.SetParent(Holder.transform);
		prevPos = Input.mousePosition;
		lastPos = eventData.position;
	}

	private int dirSign =  0;
	// Called by a BaseInputModule when a drag is happening.
	public void OnDrag(PointerEventData eventData){
		// The first two drag events after each begin are ignored; OnEndDrag resets the counter.
		if(dragEventCount < 2 ){
			dragEventCount ++;
			return;
		}
		// Moving right gives -1, and left or no horizontal move gives +1.
		dirSign = (Input.mousePosition.x > prevPos.x)? -1 : 1;
		Target.transform.DORotate(new Vector3(0,TouchRotateAmount * dirSign,0), 0f ,RotateMode.LocalAxisAdd).SetEase(RotateEase).SetId("MeshRotation");
		prevPos = eventData.position;
	}

	private int dragEventCount = 0;
	
	// Called by a BaseInputModule when a drag is ended.
	public void OnEndDrag(PointerEventData eventData){
		// lastPos holds the drag start, so this is the whole drag distance clamped to 300 pixels:
		// 150 pixels maps to 0.5, giving 50 extra degrees. If no drag event passed the guard yet,
		// dirSign is still 0 and no extra spin is added.
		float flickRatio = ConvertRange(0,300,0,1, Mathf.Clamp((eventData.position - lastPos ).magnitude, 0, 300));
		Target.transform.DORotate(new Vector3(0,Target.transform.rotation.eulerAngles.y + 100 * dirSign *flickRatio ,0), .5f ,RotateMode.FastBeyond360 ).SetEase(Ease.OutQuint).SetId("MeshRotation").OnComplete(delegate{
			GenericSingleton<MainLoop>.Instance.IsMainMenu = true;
			GenericSingleton<MainLoop>.Instance.menuCamera.transform.SetParent(GenericSingleton<MainLoop>.Instance.player.transform);
			GenericSingleton<MainLoop>.Instance.wheatherManager.gameObject.transform.SetParent(GenericSingleton<MainLoop>.Instance.player.transform);
		});
		prevPos = Vector2.zero;
		dragEventCount = 0;
	}

	public static float ConvertRange(
		float originalStart,float originalEnd, // original range
		float newStart, float newEnd, // desired range
		float value) // value to convert
	{
		// Linear mapping; with equal original ends the double division yields infinity or NaN
		// instead of throwing.
		double scale = (double)(newEnd - newStart) / (originalEnd - originalStart);
		return (float)(newStart + ((value - originalStart) * scale));
	}

}
