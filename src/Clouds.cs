/*
 * Fills this object with cloud sprites and makes them drift with parallax as it moves. Start
 * creates cloudCount children and scatters them. RepositionClouds runs again on each level load
 * and gives each cloud a unique depth that sets its scale and draw order. Update shifts the clouds
 * against the object's motion and wraps them inside an 18 by 12 box.
 */
using UnityEngine;
using System.Collections.Generic;

public class Clouds : MonoBehaviour {
	public int cloudCount = 40;
	private List<SpriteRenderer> renderers = new List<SpriteRenderer>();

	public Sprite[] Sprites;

	private Vector3 horizontalShift = new Vector3(18, 0, 0);
	private Vector3 vertikalShift = new Vector3(0, 12, 0);

	private float hMin, hMax;
	private float vMin, vMax;
	private Vector3 prevPos;

	void Start(){
		hMax = horizontalShift.x/2;
		hMin = -hMax;
		vMax = vertikalShift.y/2;
		vMin = -vMax;
		CreateClouds();
		RepositionClouds();
	}

	void CreateClouds(){
		for(int i=0; i<cloudCount; i++){
			GameObject obj = new GameObject("Cloud");
			obj.transform.parent = transform;
			SpriteRenderer spr = obj.AddComponent<SpriteRenderer>();
			spr.sprite = Sprites[Random.Range(0, Sprites.Length)];
			renderers.Add(spr);
		}
	}

	void Update () {
		// Если камера сместилась, сместить и облака
		if(prevPos != transform.position){
			foreach(Transform t in transform){
				// Children already follow the parent fully, so this pulls each one back by half
				// its scale times the move. A cloud of scale 1 ends up moving half as far as the
				// camera.
				t.position += (prevPos-transform.position)*t.localScale.x/2;
// Горизонтальный сдвиг
if(t.localPosition.x > hMax){
	t.localPosition -= horizontalShift;
} else if(t.localPosition.x < hMin){
	t.localPosition += horizontalShift;
}
// Вертикальный сдвиг
if(t.localPosition.y > vMax){
	t.localPosition -= vertikalShift;
} else if(t.localPosition.y < vMin){
	t.localPosition += vertikalShift;
}
// Сдвиг по 3-й оси
t.localPosition = new Vector3(t.localPosition.x, t.localPosition.y, -10);
			}
			prevPos = transform.position;
		}
	}

	void OnLevelWasLoaded(){
		RepositionClouds();
	}

	/// <summary>
	/// Переставить облака по случайным местам
	/// </summary>
	void RepositionClouds(){
		float w =10;
		float h = 8;
		List<int> zRand = new List<int>();
		int z;
		for(int i=0; i<renderers.Count; i++){
			do{
				// Random.Range excludes 500, so there are 300 distinct depths, and a cloudCount
				// above 300 never leaves this loop. A z of 200 gives scale 1.5 and sorting order
				// -2000, which draws it in front of deeper, smaller clouds.
				z = Random.Range(200, 500);
			}while(zRand.Contains(z));
			zRand.Add(z);
			renderers[i].sortingOrder = -10*z;
			renderers[i].transform.localScale = new Vector3(300f/z, 300f/z, 300f/z);
			renderers[i].transform.localRotation = Quaternion.identity;
			renderers[i].transform.localPosition = new Vector3(Random.Range(-w, w), Random.Range(-h, h), 0);
		}
	}
}
