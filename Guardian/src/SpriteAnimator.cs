using System;

namespace Guardian
{
    /// <summary>
    /// Animates a property over a period of time.
    /// </summary>
    public class SpriteAnimator
    {
        /// <summary>
        /// If 1 the animator will go from Start to End, if -1 from End to
        /// Start.
        /// </summary>
        public float AnimationDirection;

        /// <summary>
        /// Determines if the animator is running or not
        /// </summary>
        public bool Running;

        /// <summary>
        /// Time elapsed since starting.
        /// </summary>
        public float Elapsed;

        /// <summary>
        /// The current value being animated.
        /// </summary>
        public float Value;

        /// <summary>
        /// Determines the duration of the animation.
        /// </summary>
        public float AnimationTime;

        /// <summary>
        /// The initial value of the animation.
        /// </summary>
        public float StartValue;

        /// <summary>
        /// The target value of the animation.
        /// </summary>
        public float EndValue;

        /// <summary>
        /// Determines if this animarot loops its animation or not.
        /// </summary>
        public bool Loop;
        
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="animationTime">The time it takes to run the
        /// full animation.</param>
        public SpriteAnimator(float startValue, float endValue, float animationTime)
        {
            Initialize(startValue, endValue, animationTime);
        }

        public void Initialize(float startValue, float endValue, float animationTime)
        {
            StartValue = startValue;
            EndValue = endValue;
            AnimationTime = animationTime;

            if (StartValue <= EndValue)
            {
                AnimationDirection = 1.0f;
            }
            else
            {
                AnimationDirection = -1.0f;
            }

            Elapsed = 0.0f;
            Value = StartValue;
        }

        /// <summary>
        /// Starts the animation.
        /// </summary>
        public virtual void Start()
        {
            if (AnimationDirection > 0)
            {
                Elapsed = 0;
            }
            else
            {
                Elapsed = AnimationTime;
            }

            Running = true;
        }

        public virtual void Forward()
        {
            AnimationDirection = Math.Abs(AnimationDirection);

            if (!Running)
            {
                Start();
            }
        }

        public virtual void Backward()
        {
            AnimationDirection = -Math.Abs(AnimationDirection);

            if (!Running)
            {
                Start();
            }
        }

        public virtual void Reverse()
        {
            if (Running)
            {
                AnimationDirection = -AnimationDirection;
            }
            else
            {
                Start();
            }
        }

        /// <summary>
        /// Updates the animation.
        /// </summary>
        public virtual void Update()
        {
            if (!Running)
            {
                return;
            }
            
            Elapsed += Globals.ElapsedTime * AnimationDirection;

            if (Elapsed < 0)
            {
                Elapsed = 0;
            }
            else if (Elapsed > AnimationTime)
            {
                Elapsed = AnimationTime;
            }

            float relativeElapsed = Elapsed / AnimationTime;

            Value = StartValue + (EndValue - StartValue) * relativeElapsed;

            if (AnimationDirection > 0 && relativeElapsed >= 1)
            {
                Running = Loop;

                AnimationDirection = -AnimationDirection;
            }
            else if (AnimationDirection < 0 && relativeElapsed <= 0)
            {
                Running = Loop;

                AnimationDirection = -AnimationDirection;
            }
        }
    }

    /// <summary>
    /// A collection of animators that play in sequence.
    /// </summary>
    public class SpriteAnimators
    {
        System.Collections.Generic.List<SpriteAnimator> animators;

        int currentAnimator;

        public SpriteAnimators()
        {
            animators = new System.Collections.Generic.List<SpriteAnimator>();

            currentAnimator = -1;
        }

        public void Start()
        {
            currentAnimator = 0;
        }

        public void Update()
        {
            // Before Start, or with no animators, there is nothing to run.
            if (currentAnimator >= 0 && currentAnimator < animators.Count)
            {
                animators[currentAnimator].Update();
            }
        }
    }
}
