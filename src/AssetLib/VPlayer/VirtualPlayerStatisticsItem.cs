/*
 * Holds the labels of one result row filled by ShowResults.
 */
using UnityEngine;

namespace Assets.AssetLib.VPlayer
{
	class VirtualPlayerStatisticsItem : MonoBehaviour
	{
		public UILabel Num;
		public UILabel Steps;
		public UILabel Score;
		public UILabel Win;
		public UILabel Fail;
		public UILabel Damage;
		public UILabel FuuuFactor;
	}
}
