/*
 * Plays one animation when a trigger enters and another when it exits, both on the same
 * UIElementProperty of the element. Entering stops the exit animation and restarts the enter
 * animation, and exiting does the reverse. As a result, this action leaves at most one of the pair
 * running for each element and property. Either animation may be null, and then its stop and start
 * steps are skipped.
 */
using Zenrovik.UModeler.UI.Media;
using UnityEngine;

namespace Zenrovik.UModeler.UI {
    /// <summary>
    /// <see cref="TriggerBase"/>がトリガーとなる<see cref="AnimationBase"/>アクションを表します。
    /// </summary>
    public class AnimationTriggerAction : TriggerAction {
        /// <summary>
        /// <see cref="TriggerBase"/>がトリガに遷移したときに<see cref="AnimationBase"/>アクションを開始するアニメーションを取得または設定します。
        /// </summary>
        public AnimationBase EnterAnimation {
            get;
            set;
        }

        /// <summary>
        /// <see cref="TriggerBase"/>がトリガーを終了する状態に遷移したときに<see cref="AnimationBase"/>アクションを開始するアニメーションを取得または設定します。
        /// </summary>
        public AnimationBase ExitAnimation {
            get;
            set;
        }

        /// <summary>
        /// <see cref="UIElementProperty"/>のアニメーションを開始するプロパティを取得または設定します。循環参照に気を付けてください。
        /// </summary>
        public UIElementProperty Property {
            get;
            set;
        }

        /// <summary>
        /// <see cref="Enter"/>の状態に遷移するかを確認します。
        /// </summary>
        /// <param name="frameworkElement">
        /// <see cref="FrameworkElement"/>の型インスタンス。
        /// </param>
        /// <returns>
        /// <see cref="Enter"/>の状態に移行できる場合はtrue、できない場合falseを返します。
        /// </returns>
        protected override bool CanEnter(FrameworkElement frameworkElement) {
            // Both directions use this same check, so an action with no Property never starts or
            // stops anything.
            return this.Property != null;
        }

        /// <summary>
        /// <see cref="Exit"/>の状態に遷移するかを確認します。
        /// </summary>
        /// <param name="frameworkElement">
        /// <see cref="FrameworkElement"/>の型インスタンス。
        /// </param>
        /// <returns>
        /// <see cref="Exit"/>の状態に移行できる場合はtrue、できない場合falseを返します。
        /// </returns>
        protected override bool CanExit(FrameworkElement frameworkElement) {
            return this.Property != null;
        }

        /// <summary>
        /// <see cref="TriggerBase"/>の<see cref="TriggerBase.IsEqual"/>がfalseになったときに開始するアニメーションを再生します。
        /// </summary>
        /// <param name="frameworkElement">
        /// <see cref="FrameworkElement"/>の型インスタンス。
        /// </param>
        protected override void OnEnter(FrameworkElement frameworkElement) {
            // Stop comes before start, so an exit animation that is still running is halted before
            // the enter animation begins on the same property.
            this.StopAnimation(this.ExitAnimation, frameworkElement);
            this.StartAnimation(this.EnterAnimation, frameworkElement);
        }

        /// <summary>
        /// <see cref="TriggerBase"/>の<see cref="TriggerBase.IsEqual"/>がtrueになったときに開始するアニメーションを再生します。
        /// </summary>
        /// <param name="frameworkElement">
        /// <see cref="FrameworkElement"/>の型インスタンス。
        /// </param>
        protected override void OnExit(FrameworkElement frameworkElement) {
            this.StopAnimation(this.EnterAnimation, frameworkElement);
            this.StartAnimation(this.ExitAnimation, frameworkElement);
        }

        /// <summary>
        /// Only an animation that reports itself playing for this element and property is stopped;
        /// a stopped or ended one is left as it is.
        /// </summary>
        private void StopAnimation(AnimationBase animation, FrameworkElement frameworkElement) {
            if (animation != null) {
                var property = this.Property;

                if (animation.IsPlaying(frameworkElement, property)) {
                    animation.Stop(frameworkElement, property);
                }
            }
        }
        /// <summary>
        /// An animation that is playing or has ended is reset first, so Start runs from its reset
        /// state each time the trigger fires. A fresh animation is started directly.
        /// </summary>
        private void StartAnimation(AnimationBase animation, FrameworkElement frameworkElement) {
            if (animation != null) {
                var property = this.Property;

                if (animation.IsPlaying(frameworkElement, property) || animation.IsEnded(frameworkElement, property)) {
                    animation.Reset(frameworkElement, property);
                }

                animation.Start(frameworkElement, property);
            }
        }
    }
}
