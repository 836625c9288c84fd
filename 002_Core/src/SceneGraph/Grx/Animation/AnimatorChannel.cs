/*
 * Runs one animation layer with two players: the first holds the current clip, the second holds
 * the incoming clip during a blend. BlendAnim starts the second player and a blend timer when a
 * clip is already playing, and otherwise starts the first player directly. PlayAnim replaces the
 * current clip and cancels any blend. Update advances the timer, swaps the players once the blend
 * is over, then samples one or both players into the caller's result, or writes a rest pose when
 * no clip is loaded.
 */
using Microsoft.Xna.Framework;

using Build.Assets.Grx;

namespace Core.SceneGraph.Grx.Animation
{
    class AnimatorChannel
    {
        /// <summary>
        /// Bone capacity of each result; Animator sizes its world matrix array and its initial
        /// results from it.
        /// </summary>
        public const int NumMaxBones = 39;

        AnimationPlayer _animPlayer1, _animPlayer2;

        /// <summary>
        /// Per-player samples, used only while both players hold clips and then mixed into the
        /// caller's result.
        /// </summary>
        AnimBoneResult _bones1, _bones2;

        /// <summary>
        /// A _blendingTimeMax above 0 marks a blend in progress; _blendingTimeAcc is the time spent
        /// in that blend so far.
        /// </summary>
        int _blendingTimeAcc;
        int _blendingTimeMax;

		public AnimatorChannel(SkinningData skinningData)
		{
			_animPlayer1 = new AnimationPlayer(skinningData);
			_animPlayer2 = new AnimationPlayer(skinningData);

            _bones1 = new AnimBoneResult();
            _bones2 = new AnimBoneResult();

            _blendingTimeAcc = 0;
            _blendingTimeMax = 0;
		}

        public bool GetCurrentLocator (ref Quaternion rot, ref Vector3 position)
        {
            AnimationPlayer p = null;
            // During a blend the locator comes from the incoming clip.
            if (_blendingTimeMax > 0)
                p = _animPlayer2;
            else
                p = _animPlayer1;

            return (p != null && p.GetCurrentLocator(ref rot, ref position));
        }

		/// <summary>
		/// Weight blendWeight = elapsed / blend time; 150 ms into a 300 ms blend gives 0.5. At
		/// blendWeight &gt;= 1, or on a throttled update mid-blend, the swap happens before
		/// sampling, so that frame shows only the new clip.
		/// </summary>
		internal void Update(int dtmesc, ref AnimBoneResult bones, bool bDiscardBlendDetail)
		{
            float blendWeight;
            if (_blendingTimeMax > 0)
            {
                _blendingTimeAcc += dtmesc;
                blendWeight = (float)_blendingTimeAcc / (float)_blendingTimeMax;
            }
            else
                blendWeight = 0.0f;

            if ((blendWeight != 0 && bDiscardBlendDetail == true) || blendWeight >= 1.0f)
            {
                _blendingTimeMax = 0;

                // Swap animation.
                _animPlayer1.Swap(_animPlayer2);
                // Clearing the second player sends later frames down the single-clip path.
                _animPlayer2.StartClip(null, null, 0);
            }

            if (_animPlayer1.CurrentClip != null && _animPlayer2.CurrentClip != null)
            {
                _animPlayer1.Update(dtmesc, ref _bones1);
                _animPlayer2.Update(dtmesc, ref _bones2);

                AnimationPlayer.Blend(ref _bones1, ref _bones2, blendWeight, ref bones);
                bones.bUpdate = true;
            }
            else if (_animPlayer1.CurrentClip != null)
            {
                _animPlayer1.Update(dtmesc, ref bones);
                bones.bUpdate = true;
            }
            else
            {
                // With no clip, the rest pose is written and every bone is flagged, so this
                // channel claims every bone that a lower-index channel has not claimed when
                // Animator picks sources.
                bones.bUpdate = true;
                for (int i = 0; i < bones.Position.Length; i ++)
                {
                    bones.Position [i] = Vector3.Zero;
                    bones.Rotation [i] = Quaternion.Identity;

                    bones.Updated [i] = true;
                }
            }
		}

		public void PlayAnim(int animKey, AnimationBinding idxBoneBindings, int loops)
		{
			// A key whose clip the engine cannot find leaves the channel unchanged.
			AnimAsset animClip = Engine.GetAnimClip(idxBoneBindings.HashAnimAsset);
			if (animClip != null)
			{
				_animPlayer1.StartClip(animClip, idxBoneBindings.BoneIdx, loops);
                _blendingTimeMax = 0;
			}
		}

        public void BlendAnim(int animKey, AnimationBinding idxBoneBindings, int blendingTimeMS, int numLoops)
        {
            AnimAsset animClip = Engine.GetAnimClip(idxBoneBindings.HashAnimAsset);
            if (animClip != null)
            {
                // A blend needs something to blend from; with no current clip the new one starts
                // at once.
                if (_animPlayer1.CurrentClip != null)
                {
                    _animPlayer2.StartClip(animClip, idxBoneBindings.BoneIdx, numLoops);
                    _blendingTimeMax = blendingTimeMS; // Set of blending time.
                    _blendingTimeAcc = 0;
                }
                else
                {
                    _animPlayer1.StartClip(animClip, idxBoneBindings.BoneIdx, numLoops);
                    _blendingTimeMax = 0;
                }
            }
        }

		internal void PauseAnim()
		{

		}

		internal void ResumeAnim()
		{

		}

		internal bool IsAnimAtEnd()
		{
			// During a blend this reflects the outgoing clip, which is still in the first player.
			return ((_animPlayer1.CurrentClip != null) && _animPlayer1.AtEnd);
		}

		internal float CurrentFPS
		{
			get
			{
				if (_animPlayer1 != null)
					return _animPlayer1.FactorFPS;

				if (_animPlayer2 != null)
					return _animPlayer2.FactorFPS;

				return 0f;
			}

			// Writes both players so they run at one shared factor.
			set
			{
				if (_animPlayer1 != null)
					_animPlayer1.FactorFPS = value;

				if (_animPlayer2 != null)
					_animPlayer2.FactorFPS = value;
			}
		}

    }
}
