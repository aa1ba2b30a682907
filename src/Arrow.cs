/*
 * Arrow projectile that, on a hit, swaps to a broken sprite, sticks to the target and fades out.
 * Awake caches the renderer's starting sprite and color, and OnEnable restores them, so an arrow
 * reused after a fade looks whole again.
 */
using UnityEngine;
using System.Collections;

public class Arrow : Bullet
{
	[SerializeField]
	private Sprite 					brokenArrowSprite;
	
	private SpriteRenderer 			spriteRenderer;
	private Sprite		 			originalSprite;
	private Color					originalColor;
	
	protected override void Awake()
	{
		base.Awake();
		spriteRenderer 		= GetComponent<SpriteRenderer>();
		originalColor 		= spriteRenderer.color;
		originalSprite		= spriteRenderer.sprite;
	}

	private void OnEnable()
	{
		spriteRenderer.sprite = originalSprite;
		spriteRenderer.color = originalColor;
	}

	protected override IEnumerator ImpactEffect()
	{
		// With no target there is nothing to stick to, so the broken sprite and fade are skipped.
		if(target == null) yield break;
		spriteRenderer.sprite = brokenArrowSprite;
		
		StartCoroutine(FollowTarget());
		yield return new WaitForSeconds(0.15f);
		
		Color fadeColor = spriteRenderer.color;
		while(fadeColor.a > 0){
			// At 3 alpha per second, a fully opaque arrow disappears in about a third of a second.
			fadeColor.a -= Time.deltaTime * 3;
			spriteRenderer.color = fadeColor;
			if(target == null) break;
			yield return null;
		}
	}
	
	protected IEnumerator FollowTarget(){
		// The offset is taken once, so the arrow keeps its position relative to the target as the
		// target moves; the loop ends when the target is destroyed.
		Vector3 initialOffset = target.transform.position - transform.position;
		while(target != null){
			transform.position = target.transform.position - initialOffset;
			yield return null;
		}
	}
}
