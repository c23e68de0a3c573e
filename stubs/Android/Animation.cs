// Stand-in for Android.Animation: there are no frames. An animator raises AnimationStart when it is
// started and ends on the next turn of the UI thread, with the property set to its last value and
// AnimationEnd raised, like the view animations in Views.cs.
using System;
using System.Reflection;

namespace Android.Animation
{
    public abstract class Animator : Java.Lang.Object
    {
        public event EventHandler AnimationStart;
        public event EventHandler AnimationEnd;

        public long Duration { get; private set; } = 300;
        public bool IsRunning { get; private set; }

        public virtual Animator SetDuration(long duration)
        {
            Duration = duration;
            return this;
        }

        public virtual void Start()
        {
            IsRunning = true;
            AnimationStart?.Invoke(this, EventArgs.Empty);
            Host.Post(() =>
            {
                if (!IsRunning)
                {
                    return;
                }
                End();
                IsRunning = false;
                AnimationEnd?.Invoke(this, EventArgs.Empty);
            });
        }

        // Sets the end values.
        internal abstract void End();
    }

    public class ValueAnimator : Animator
    {
        public override ValueAnimator SetDuration(long duration)
        {
            base.SetDuration(duration);
            return this;
        }

        internal override void End() { }
    }

    public class ObjectAnimator : ValueAnimator
    {
        private Java.Lang.Object m_target;
        private string m_sProperty;
        private float[] m_values;

        // One value animates from the current one to it; the stand-in only needs the last.
        public static ObjectAnimator OfFloat(Java.Lang.Object target, string propertyName, params float[] values)
        {
            return new ObjectAnimator { m_target = target, m_sProperty = propertyName, m_values = values };
        }

        public override ObjectAnimator SetDuration(long duration)
        {
            base.SetDuration(duration);
            return this;
        }

        // The property's setter: "translationY" sets TranslationY. A property the target lacks is
        // left alone, as Android does (it logs that the setter was not found).
        internal override void End()
        {
            if (m_target == null || string.IsNullOrEmpty(m_sProperty) || m_values == null || m_values.Length == 0)
            {
                return;
            }
            string sName = char.ToUpperInvariant(m_sProperty[0]) + m_sProperty.Substring(1);
            PropertyInfo p = m_target.GetType().GetProperty(sName, BindingFlags.Public | BindingFlags.Instance);
            if (p != null && p.GetSetMethod() != null && p.PropertyType == typeof(float))
            {
                p.SetValue(m_target, m_values[m_values.Length - 1]);
            }
        }
    }
}
