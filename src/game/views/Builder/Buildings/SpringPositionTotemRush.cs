namespace Assets.game.views.Builder.Buildings
{
	using System;
	using UnityEngine;

	/// <summary>
	/// Springs the local position towards target while enabled. On arrival it snaps there, turns
	/// itself off and calls onFinished.
	/// </summary>
	public class SpringPositionTotemRush : MonoBehaviour
	{
		public Vector3 target = Vector3.zero;
		public float strength = 10f;
		public Action onFinished;

		private void Update()
		{
			var position = Vector3.Lerp(this.transform.localPosition, this.target, 1f - Mathf.Exp(-this.strength * Time.deltaTime));
			if ((position - this.target).sqrMagnitude < 0.01f)
			{
				position = this.target;
				this.enabled = false;
			}
			this.transform.localPosition = position;
			if (!this.enabled && this.onFinished != null)
			{
				this.onFinished();
			}
		}
	}
}
