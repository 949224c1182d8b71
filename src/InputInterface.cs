using UnityEngine;

/// <summary>
/// deltaPosition only changes while an instance of this component runs Update each frame.
/// </summary>
public class InputInterface : MonoBehaviour {

	private static float _previousPinch = 0;
	private static Vector3? _previousPosition;
	private static Vector3? _deltaPosition;

	//--------------------------------
	// return number of inputs(mouse or touch)
	public static int touchCount(){
		return Input.touchCount;
	}

	//--------------------------------
	// return the position of the first input
	public static Vector3 position(){
		if( Input.touchCount > 0 ){
			return Input.touches[0].position;
		}
		// Zero is also a valid touch at the bottom-left corner, so check touchCount() first.
		return Vector3.zero;
	}

	//--------------------------------
	// screen was touched this frame
	public static bool ClicDown(){

		if( Input.touchCount == 1 ){
			return Input.touches[0].phase == TouchPhase.Began;
		}

		return false;
	}

	//--------------------------------
	// finger was lifted this frame
	public static bool ClicUp(){

		if( Input.touchCount == 1 ){
			return Input.touches[0].phase == TouchPhase.Ended;
		}
			
		return false;
	}

	//--------------------------------
	// has pressed down in the specified zone
	public static bool ClicDown(Rect zone){
		
		// Unlike ClicDown(), any number of fingers may be down; any touch beginning inside the
		// zone counts.
		for( int i=0; i< InputInterface.touchCount(); i++ ){
			
			if( Input.touches[i].phase == TouchPhase.Began &&
				zone.Contains( Input.touches[i].position ) ){
					return true;
				}
		}
		return false;
	}

	//--------------------------------
	// has click in the specified zone
	// Stay, Moved ou Began
	public static bool Clic(Rect zone){

		for( int i=0; i< InputInterface.touchCount(); i++ ){

			if( Input.touches[i].phase == TouchPhase.Stationary ||
				Input.touches[i].phase == TouchPhase.Moved ||
				Input.touches[i].phase == TouchPhase.Began ){
				if( zone.Contains( Input.touches[i].position ) ){
					return true ;
				}
			}
		}
		return false;
	}

	//--------------------------------
	// has click
	// Stay, Moved ou Began
	public static bool Clic(){

		for( int i=0; i< InputInterface.touchCount(); i++ ){

			if( Input.touches[i].phase == TouchPhase.Stationary ||
				Input.touches[i].phase == TouchPhase.Moved ||
				Input.touches[i].phase == TouchPhase.Began ){
					return true ;
				}
		}
		return false;
	}


	//--------------------------------
	// screen has two fingers engaged
	public static bool HasTwoPoints(){
		
		if( Input.touchCount == 2 ){
			if( Input.touches[0].phase == TouchPhase.Stationary ||
				Input.touches[0].phase == TouchPhase.Moved ){
				if( Input.touches[1].phase == TouchPhase.Stationary ||
					Input.touches[1].phase == TouchPhase.Moved ){
						return true;
					}
			}
		}
		
		return false;
	}
	
	//--------------------------------
	// distance between the two fingers, in world space if a camera is indicated
	// the positions are calculated in the camera referential
	public static float DistanceTwoPoints( Camera camera = null ){
			
		// if 2 detected touch
		if( Input.touchCount == 2 ){
			if( Input.touches[0].phase == TouchPhase.Stationary ||
				Input.touches[0].phase == TouchPhase.Moved ){
				if( Input.touches[1].phase == TouchPhase.Stationary ||
					Input.touches[1].phase == TouchPhase.Moved ){
					
					// no camera
					if( camera == null ){
						Vector2 pos1 = new Vector2( Input.touches[0].position.x, Input.touches[0].position.y );
						Vector2 pos2 = new Vector2( Input.touches[1].position.x, Input.touches[1].position.y );
						return Vector2.Distance( pos1, pos2 );
					}
					// with camera
					Vector3 pos3d1 =
						camera.ScreenToWorldPoint(
						new Vector3(Input.touches[0].position.x,Input.touches[0].position.y, -camera.transform.position.z )
						);
					Vector3 pos3d2 =
						camera.ScreenToWorldPoint(
						new Vector3(Input.touches[1].position.x,Input.touches[1].position.y, -camera.transform.position.z )
						);
					
					return Vector3.Distance( pos3d1, pos3d2 );
				}
			}
		}
		
		// -1 unless exactly two fingers are settled; check before treating it as a distance.
		return -1;
	}
	
	//--------------------------------
	// variation of the distance between the two points since the last call
	public static float molette(){
		
		if( Input.touchCount == 2 ){
			if( Input.touches[0].phase == TouchPhase.Stationary ||
				Input.touches[0].phase == TouchPhase.Moved ){
				if( Input.touches[1].phase == TouchPhase.Stationary ||
					Input.touches[1].phase == TouchPhase.Moved ){
					
					float pinch = 0;
					
					float fingersDistance = (Input.touches[0].position - Input.touches[1].position).magnitude;
					// The first frame of a pinch has no previous distance and returns 0 instead of
					// the full finger gap.
					if( _previousPinch > 0 ){
						pinch = (fingersDistance - _previousPinch);
					}
					_previousPinch = fingersDistance;
					
					// Pixels scaled down: fingers going from 100 to 150 px apart give 50 * 0.2 =
					// 10.
					return pinch * 0.2f;
				}
			}
			
			// Reached on the frame a second finger begins or one ends, so the next pinch starts
			// fresh.
			_previousPinch = 0;
		}
		
		return 0;
	}

	//--------------------------------
	// return detta Position
	public static Vector3 deltaPosition(){
		if (_deltaPosition != null) {
			return (Vector3)_deltaPosition; 
		}
		return Vector3.zero;
	}

	//--------------------------------
	// Use this for initialization
	private void Start () {
	
	}
	
	// Update is called once per frame
	private void Update () {
		if( Input.touchCount > 0 ){
			Vector3 newPosition = position();
			// On the first touched frame the delta stays null, so deltaPosition() reports zero.
			if( _previousPosition != null ){
				_deltaPosition = newPosition - (Vector3)_previousPosition;
			}
			_previousPosition = newPosition;
		}
		else{
			_deltaPosition = null;
			_previousPosition = null;
		}
	}
}
