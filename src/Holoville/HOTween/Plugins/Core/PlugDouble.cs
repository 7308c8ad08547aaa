using UnityEngine;

namespace Holoville.HOTween.Plugins.Core
{
	/// <summary>
	/// Tween plugin for doubles (native from v1.2.500)
	/// </summary>
	public class PlugDouble : ABSTweenPlugin
	{
		/// <summary>
		/// Int properties are accepted too, but the tween values themselves are always doubles.
		/// </summary>
		internal static System.Type[] validPropTypes = new System.Type[] {typeof(double), typeof(int)};
		internal static System.Type[] validValueTypes = new System.Type[] {typeof(double)};

		double typedStartVal, typedEndVal, changeVal;

		#region Constructors

		/// <summary>
		/// Creates a new PlugDouble instance, with <u>isRelative</u> set to FALSE and easeType to <b>EaseType.EaseOutQuad</b>.
		/// </summary>
		/// <param name="p_endVal">End value of the tween.</param>
		public PlugDouble( double p_endVal ) : base( p_endVal, false )
		{
		}

		/// <summary>
		/// Creates a new PlugDouble instance, with <u>isRelative</u> set to FALSE.
		/// </summary>
		/// <param name="p_endVal">End value of the tween.</param>
		/// <param name="p_easeType">Ease type.</param>
		public PlugDouble( double p_endVal, Holoville.HOTween.EaseType p_easeType ) : base( p_endVal, p_easeType, false )
		{
		}

		/// <summary>
		/// Creates a new PlugDouble instance, with the easetype set to <b>EaseType.EaseOutQuad</b>.
		/// </summary>
		/// <param name="p_endVal">End value of the tween.</param>
		/// <param name="p_isRelative">If <i>TRUE</i> the tween will be relative.</param>
		public PlugDouble( double p_endVal, bool p_isRelative ) : base( p_endVal, p_isRelative )
		{
		}

		/// <summary>
		/// Creates a new PlugDouble instance.
		/// </summary>
		/// <param name="p_endVal">End value of the tween.</param>
		/// <param name="p_easeType">Ease type.</param>
		/// <param name="p_isRelative">If <i>TRUE</i> the tween will be relative.</param>
		public PlugDouble( double p_endVal, Holoville.HOTween.EaseType p_easeType, bool p_isRelative ) : base( p_endVal, p_easeType, p_isRelative )
		{
		}

		/// <summary>
		/// Creates a new PlugDouble instance, with the easetype set to <b>EaseType.EaseOutQuad</b>.
		/// </summary>
		/// <param name="p_endVal">End value of the tween.</param>
		/// <param name="p_easeAnimCurve">Animation curve to use for the easy function.</param>
		/// <param name="p_isRelative">If <i>TRUE</i> the tween will be relative.</param>
		public PlugDouble( double p_endVal, AnimationCurve p_easeAnimCurve, bool p_isRelative ) : base( p_endVal, p_easeAnimCurve, p_isRelative )
		{
		}

		#endregion

		#region Overrides

		/// <summary>
		/// Gets or sets the startVal, converting it to the correct Double format (from v1.2.400).
		/// </summary>
		protected override object startVal {
			set {
				// A relative From tween starts at end plus the given offset, so typedEndVal must
				// be set first. Example: end 10, value 5 gives start 15.
				if ( tweenObj.isFrom && isRelative ) {
					_startVal = typedStartVal = typedEndVal + System.Convert.ToDouble( value );
				} else {
					_startVal = typedStartVal = System.Convert.ToDouble( value );
				}
			}
			get {
				return _startVal;
			}
		}
		/// <summary>
		/// Gets or sets the endVal, converting it to the correct Double format (from v1.2.400).
		/// </summary>
		protected override object endVal {
			set {
				_endVal = typedEndVal = System.Convert.ToDouble( value );
			}
			get {
				return _endVal;
			}
		}

		protected override float GetSpeedBasedDuration( float p_speed )
		{
			// Duration is the change divided by speed, made positive. Example: change -20 at speed
			// 4 gives 5 seconds.
			float duration = ( float )changeVal / p_speed;
			if ( duration < 0 ) duration = -duration;
			return duration;
		}
		
		protected override void SetChangeVal()
		{
			// A relative To tween stores the change itself in endVal. Example: endVal 5 moves the
			// value by 5 from wherever it starts.
			if ( isRelative && !tweenObj.isFrom ) changeVal = typedEndVal;
			else changeVal = typedEndVal - typedStartVal;
		}
		
		protected override void SetIncremental( int p_diffIncr )
		{
			// Each loop shifts the start by a whole change. Example: change 3 and diff 2 raise the
			// start by 6.
			typedStartVal += changeVal * p_diffIncr;
		}
		protected override void SetIncrementalRestart()
		{
			double prevStartVal = typedStartVal;
			// Goes through the startVal setter so typedStartVal is refreshed from the property's
			// current value.
			startVal = GetValue();
			double startValDiff = typedStartVal - prevStartVal;
			// Example: previous start 2, new start 5 gives a diff of 3 and an end of 8.
			typedEndVal = typedStartVal + startValDiff;
		}
		
		protected override void DoUpdate( float p_totElapsed )
		{
			// Easing runs in floats, so start and change are narrowed to float precision here.
			SetValue((double)ease( p_totElapsed, (float)typedStartVal, (float)changeVal, _duration, tweenObj.easeOvershootOrAmplitude, tweenObj.easePeriod ));
		}

		#endregion
	}
}
