/*
 * Tweens one Transform's localPosition and, separately, one Transform's localScale over a set time
 * with a chosen easing curve. Move and Scale record the start value, target, duration and easing,
 * and reset the timer. Update must then be called once per frame to advance both by Time.deltaTime
 * and write the eased value, snapping to the target when time runs out. The two tweens keep
 * separate state, so they can target different Transforms and end at different times.
 */
using UnityEngine;

namespace ImageLayoutLib {
    /// <summary>
    /// Transform Move Tool
    /// </summary>
    public class MoveTransform
    {
        /// <summary>
        /// イージングパターン
        /// </summary>
        public enum EASING {
            /// <summary>
            /// リニア
            /// </summary>
            NONE = 0,
            /// <summary>
            /// 遅い→速い
            /// </summary>
            IN,
            /// <summary>
            /// 速い→遅い
            /// </summary>
            OUT,
            /// <summary>
            /// 遅い→速い→遅い
            /// </summary>
            INOUT
        }
        /// <summary>
        /// Position tween state: running flag, endpoints, easing, duration and elapsed time.
        /// </summary>
        bool bMove;
        Vector3 targetPos;
        Vector3 startPos;
        EASING Easing;
        float endMoveTime;
        float passTime;
        /// <summary>
        /// Scale tween state, mirroring the position fields.
        /// </summary>
        bool bScale;
        Vector3 targetScale;
        Vector3 startScale;
        EASING EasingScale;
        float endScaleTime;
        float passScaleTime;
        Transform targetTransformMove;
        Transform targetTransformScale;
        /// <summary>
        /// 移動
        /// </summary>
        /// <param name="tr">移動オブジェクトのTransform</param>
        /// <param name="target">目標地点</param>
        /// <param name="t">遷移時間</param>
        /// <param name="easing">移動パターン</param>
        public void Move( Transform tr, Vector3 target, float t, EASING easing )
        {
            // A target equal to the current position starts nothing and stops any move already
            // running.
            if (tr.localPosition != target)
            {
                bMove = true;
                targetPos = target;
                Easing = easing;
                endMoveTime = t;
                startPos = tr.localPosition;
                passTime = 0;
                targetTransformMove = tr;
            }
            else
            {
                bMove = false;
            }
         }
        /// <summary>
        /// スケール変更
        /// </summary>
        /// <param name="tr">移動オブジェクトのTransform</param>
        /// <param name="target">目標スケール</param>
        /// <param name="t">遷移時間</param>
        /// <param name="easing">移動パターン</param>
        public void Scale(Transform tr, Vector3 target, float t, EASING easing)
        {
            // Same rule as Move, applied to the scale tween.
            if (tr.localScale != target)
            {
                bScale = true;
                targetScale = target;
                EasingScale = easing;
                endScaleTime = t;
                startScale = tr.localScale;
                passScaleTime = 0;
                targetTransformScale = tr;
            }
            else
            {
                bScale = false;
            }
        }
        /// <summary>
        /// 移動中か
        /// </summary>
        public bool IsMoving()
        {
            return bMove | bScale;
        }
        /// <summary>
        /// 移動中の場合終了位置に移動
        /// </summary>
        public void Skip()
        {
            // Only the position is snapped; a running scale tween keeps going.
            if (bMove)
            {
                targetTransformMove.localPosition = targetPos;
                bMove = false;
            }
        }

        /// <summary>
        /// 更新処理
        /// </summary>
        public bool Update()
        {
            // The result reports whether any tween was running when the call began, so it is still
            // true on the frame a tween finishes.
            bool r = bMove | bScale;
            if (bMove)
            {
                passTime += Time.deltaTime;
                // A zero or elapsed duration snaps straight to the target, so the easing function
                // is never reached with a zero duration.
                if (passTime >= endMoveTime)
                {
                    if (targetTransformMove != null)
                    {

                        targetTransformMove.localPosition = targetPos;
                    }
                    bMove = false;
                    // Returning here skips the scale step for this frame, so a scale tween running
                    // alongside advances one call later.
                    return r;
                }
                Vector3 v = Move(targetPos, startPos, passTime, endMoveTime, Easing);
                if (targetTransformMove != null)
                {
                    targetTransformMove.localPosition = v;
                }
            }
            if (bScale)
            {
                passScaleTime += Time.deltaTime;
                if (passScaleTime >= endScaleTime)
                {
                    if (targetTransformScale != null)
                    {
                        targetTransformScale.localScale = targetScale;
                    }
                    bScale = false;
                    return r;
                }
                Vector3 v = Move(targetScale, startScale, passScaleTime, endScaleTime, EasingScale);
                if (targetTransformScale != null)
                {
                    targetTransformScale.localScale = v;
                }
            }
            return r;
        }
        /// <summary>
        /// Eases from start toward target by t = passtime / endtime; with start 0, target 10 and t
        /// 0.5, NONE gives 5, IN gives 2.5 (10 × t²), OUT gives 7.5 (10 × (2t − t²)) and INOUT
        /// gives 5.
        /// </summary>
        Vector3 Move( Vector3 target, Vector3 start, float passtime, float endtime, EASING easing)
        {
            Vector3 ret = Vector3.zero;
            Vector3 vx = target - start;
            float t = passtime / endtime;
            switch( easing ) {
                case EASING.NONE: {
                    ret = Vector3.Lerp(start, target, t);
                }break;
                case EASING.IN: {
                    float dx = (vx.x * t * t) + start.x;
                    float dy = (vx.y * t * t) + start.y;
                    float dz = (vx.z * t * t) + start.z;
                    ret = new Vector3(dx, dy, dz);
                } break;
                case EASING.OUT: {
                    float dx = -vx.x * t * (t - 2) + start.x;
                    float dy = -vx.y * t * (t - 2) + start.y;
                    float dz = -vx.z * t * (t - 2) + start.z;
                    ret = new Vector3(dx, dy, dz);
                } break;
                case EASING.INOUT: {
                    // INOUT runs each half on a doubled t: the first half is a halved IN curve
                    // reaching half the distance, the second a halved OUT curve covering the rest;
                    // at overall t 0.25 and distance 10 the value is 1.25.
                    t *= 2;
                    if( t < 1 ) {
                        float dx = vx.x * 0.5f * t * t + start.x;
                        float dy = vx.y * 0.5f * t * t + start.y;
                        float dz = vx.z * 0.5f * t * t + start.z;
                        ret = new Vector3(dx, dy, dz);
                    }
                    else {
                        t = t - 1;
                        float dx = -vx.x * 0.5f * (t * (t - 2) - 1) + start.x;
                        float dy = -vx.y * 0.5f * (t * (t - 2) - 1) + start.y;
                        float dz = -vx.z * 0.5f * (t * (t - 2) - 1) + start.z;
                        ret = new Vector3(dx, dy, dz);
                    }
                } break;
            }
            return ret;
        }
    }
}
