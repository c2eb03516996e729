/*
 * Keeps a shown or hidden flag and plays the matching Animator trigger. Awake must fetch the
 * Animator before Enable or InstantHide is called.
 */
using UnityEngine;

namespace Assets.game.views.Builder
{
    public class UiBuildingUpgradeSign : MonoBehaviour
	{
		private Animator _animator;
		private bool _enabled;

		public bool Enabled { get { return _enabled; } }

		void Awake()
		{
			_animator = GetComponent<Animator>();
		}

		public void Enable(bool enable)
		{
			_enabled = enable;
			SetAnimTrigger(enable ? "Appear" : "Disappear");
		}

		public void InstantHide()
		{
			SetAnimTrigger("InstantHide");
			_enabled = false;
		}

		/// <summary>
		/// All three triggers are cleared first, so only the newest request stays pending.
		/// </summary>
		private void SetAnimTrigger(string triggerName)
		{
			_animator.ResetTrigger("Appear");
			_animator.ResetTrigger("Disappear");
			_animator.ResetTrigger("InstantHide");
			_animator.SetTrigger(triggerName);
		}
	}
}
