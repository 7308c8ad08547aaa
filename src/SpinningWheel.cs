using UnityEngine;
using System;
using System.Collections.Generic;
using System.Globalization;
using Engine;

/// <summary>
/// Turns the wheel sprite so a chosen slice stops at the pointer. Speed is in radians per fixed
/// step, Acceleration and Deceleration in radians per step per step.
/// </summary>
public class SpinningWheel : MonoBehaviour 
{
	public const float TwoPI = Mathf.PI * 2.0f;
	
	public tk2dSprite WheelSprite;
	public GameObject TextLayer;
	public float SymbolDistance;
	public tk2dFont WheelTextFont;
	public float FontScale;
	public float FontLineSpacing;
	public bool IsSideways = false;
	public bool StartsBetweenSlices;
	public float Acceleration;
	public float Deceleration;
	public float MaxSpeed;
	public float MaxDuration;
	public int Direction;
	
	private List<SpinningWheelSlice> WheelSlices;
	private List<tk2dTextMesh > WheelText;
	private float WheelSliceRads;
	
	private bool IsSpinning;
	private bool IsSlowing;
	
	private float RotationInRadians;
	private float Speed;
	private float ElapsedTime;
	private float WhenToStopSpinning;
	
	public void PopulateWheel(List<SpinningWheelSlice> wheelSlices) 
	{
		WheelSlices = wheelSlices;
		WheelText = new List<tk2dTextMesh>();
		
		float totalSpaces = 0.0f;
		foreach (SpinningWheelSlice slice in wheelSlices) 
		{
			totalSpaces += slice.SliceSize;
		}
		// This is the arc of one unit of SliceSize, not of one slice. For example, sizes 1, 2 and
		// 1 give four units of PI/2 each.
		WheelSliceRads = SpinningWheel.TwoPI / totalSpaces;
		
		float halfArc = WheelSliceRads / 2.0f;
		float theta = 0.0f;
		// Starting at -1 puts the centre of the first unit at angle 0.
		double sliceCount = -1;
		
		for (int i = 0; i < wheelSlices.Count; ++i) 
		{
			sliceCount += wheelSlices[i].SliceSize;
			GameObject go = new GameObject();
			go.transform.position = Vector3.zero;
			go.transform.rotation = Quaternion.identity;
			go.transform.localScale = new Vector3(1,1,1);
			go.AddComponent<tk2dTextMesh>();
			tk2dTextMesh textMesh = go.GetComponent<tk2dTextMesh>();
			textMesh.font = WheelTextFont.data;
			textMesh.maxChars = 20;
			textMesh.scale = new Vector3(FontScale, FontScale, FontScale);
			textMesh.LineSpacing = FontLineSpacing;
			textMesh.anchor = TextAnchor.UpperCenter;
			go.transform.parent = TextLayer.transform;
			go.transform.localScale = new Vector3(1,1,1);
			WheelText.Add(textMesh);
			float thisSliceSize = wheelSlices[i].SliceSize;
			// This is the angle of the slice's centre. With sizes 1, 2 and 1, the second slice has
			// sliceCount 2, so theta is (2 - 0.5) * PI/2, which is 0.75 PI.
			theta = ((float)sliceCount - (thisSliceSize - 1.0f) / 2.0f) * WheelSliceRads;
			if (StartsBetweenSlices) 
			{
				theta += halfArc;
			}
			
			// With x from Sin and y from Cos, theta runs clockwise from straight up. The opposite
			// rotation lines each label up along its radius.
			WheelText[i].transform.localPosition = new Vector3(SymbolDistance * Mathf.Sin(theta), SymbolDistance * Mathf.Cos(theta), -0.0001f);
			WheelText[i].transform.localRotation = Quaternion.AngleAxis(-theta * Mathf.Rad2Deg, Vector3.forward);
			string labelText = wheelSlices[i].GetText();
			if (IsSideways) 
			{
				string verticalText = string.Empty;
				// A sideways label must not be empty, or this index throws.
				verticalText += labelText[0];
				for (int j = 1; j < labelText.Length; ++j) 
				{
					verticalText += "\n";
					verticalText += labelText[j];
				}			
				WheelText[i].text = verticalText;
			}
			else 
			{
				WheelText[i].text = labelText;
			}

			// TextColor is "A:R:G:B", with components from 0 to 255 and '.' as the decimal point.
			// Fewer than four parts throws.
			string[] components = wheelSlices[i].TextColor.Split(':');
			float A = float.Parse(components[0], CultureInfo.InvariantCulture.NumberFormat);
			float R = float.Parse(components[1], CultureInfo.InvariantCulture.NumberFormat);
			float G = float.Parse(components[2], CultureInfo.InvariantCulture.NumberFormat);
			float B = float.Parse(components[3], CultureInfo.InvariantCulture.NumberFormat);
			WheelText[i].color = new Color(R/255.0f, G/255.0f, B/255.0f, A/255.0f);
		}		
	}
	
	public void ResetWheel() 
	{
		IsSpinning = false;
		ElapsedTime = 0f;
		Speed = 0f;
		RotationInRadians = 0f;
		WheelSprite.transform.localRotation = Quaternion.AngleAxis(RotationInRadians * Mathf.Rad2Deg, Vector3.forward);
	}
	
	public int GetWheelTextCount() 
	{
		return WheelText.Count;
	}
	
	public tk2dTextMesh GetWheelTextMesh(int index) 
	{
		return WheelText[index];
	}
	
	public bool IsWheelSpinning() 
	{
		return IsSpinning;
	}
	
	public void SpinWheel(int stopIndex) 
	{
		WhenToStopSpinning = CalculateWhenToStopSpinning(RotationInRadians, stopIndex, Direction, MaxDuration);
		ElapsedTime = 0f;
		IsSpinning = true;
	}
	
	private float CalculateWhenToStopSpinning(float currentRotationInRadians, int endIndex, int direction, float duration) 
	{
		// This uses the same -1 start as PopulateWheel, so theta matches the angle of the label.
		double slicesToSkip = -1;
		float theta;
		float offset;
		
		for (int i = 0; i <= endIndex; ++i) 
		{
			slicesToSkip += WheelSlices[i].SliceSize;
		}
		//A wheel section is WheelSliceRads radians.  we calculate the difference between the angle of the selected wheel slice
		//and TwoPI (360 degrees)
		float thisSliceSize = WheelSlices[endIndex].SliceSize;
		theta = ((float)slicesToSkip - (thisSliceSize - 1.0f) / 2.0f) * WheelSliceRads;
		offset = (TwoPI - theta);
		if (!StartsBetweenSlices) 
		{
			offset += WheelSliceRads / 2.0f;
		}
		float newRotation = Mathf.Abs(offset + currentRotationInRadians);
		if (direction == -1) 
		{
			theta = ((float)slicesToSkip + 1.0f - (thisSliceSize - 1.0f) / 2.0f) * WheelSliceRads;
			offset = theta;
			if (!StartsBetweenSlices) 
			{
				offset += WheelSliceRads / 2.0f;
			}
			newRotation = (SpinningWheel.TwoPI - currentRotationInRadians) + offset;
			newRotation = NormalizeRadians(newRotation);
		}

		//Eventually we want to get the wheel back to its default rotation at speed = 0
		float Ta = MaxSpeed / Acceleration;
		// Ta and Td are in fixed steps, and Da and Dd in radians covered while ramping. For
		// example, MaxSpeed 0.2 and Acceleration 0.01 give Ta 20 and Da 2.
		float Td = MaxSpeed / Deceleration;
		float Da = Ta * MaxSpeed / 2f;
		float Dd = Td * MaxSpeed / 2f;
		
		//Ultimately, we will have a newRotation that is less than the total distance travel when accelerating
		//and decelerating.  To compensate, for these cases we'll add a spin around the wheel until this
		//distance is a travelable distance at maxSpeed
		while (newRotation - Da - Dd <= 0) 
		{
			// Whole turns change the distance but not the angle where the wheel stops.
			newRotation += SpinningWheel.TwoPI;
		}
		
		float D = newRotation - Da - Dd;
		float Tm = D / MaxSpeed;
		//This is the time it takes the wheel to accelerate, travel at MaxSpeed, and decelerate
		float T = Tm + Ta + Td;
		//Average update time
		float Tu = T * Time.fixedDeltaTime;
		//Time left over for extra spins
		float Ts = duration - Tu;
		//This is how long one full spin takes at MaxSpeed
		float Rs = SpinningWheel.TwoPI / MaxSpeed * Time.fixedDeltaTime;
		//This is the number of wheel spins we can actually buffer in, call it C (count)
		float C = Mathf.Floor(Ts / Rs);
		// Only whole extra turns are added, so the stop angle is kept.
		float Tmw = 0f;
		if (C > 0) 
		{
			Tmw = Rs * C;
		}
		// This is the time in seconds when deceleration must begin, Td steps before the wheel
		// comes to rest.
		float final = Tu + Tmw - (Td * Time.fixedDeltaTime);

		if (Tu + Tmw > duration) 
		{
			Debug.Log("MT - We have a problem: " + (Tu + Tmw));
		}
		
		return final;
	}
	
	void FixedUpdate() 
	{
		if (!IsSpinning) 
		{
			return;
		}
	
		// Inside FixedUpdate this equals fixedDeltaTime, so ElapsedTime uses the same seconds as
		// WhenToStopSpinning.
		float deltaTime = Time.deltaTime;
		ElapsedTime += deltaTime;
	
		Speed = CalculateRotationOffset(WhenToStopSpinning, Speed);
		RotationInRadians = NormalizeRadians(RotationInRadians - (Speed * Direction));
	
		WheelSprite.transform.localRotation = Quaternion.AngleAxis(RotationInRadians * Mathf.Rad2Deg, Vector3.forward);
		// The clamp in CalculateRotationOffset makes an exact zero reachable.
		if (Speed == 0.0f) {
			IsSpinning = false;
		}
	}
	
	private float CalculateRotationOffset(float whenToStopSpinning, float speed) 
	{
		bool aboutToStop = false;
		//time passed from last frame - if last frame passed the ElapsedTime and this frame 
		//passes it, then the wheel needs to start slowing down.
		if (whenToStopSpinning - ElapsedTime <= Time.fixedDeltaTime) 
		{
			aboutToStop = true;
		}
		if (aboutToStop) 
		{
			// ElapsedTime only grows, so once this branch is taken it is taken on every later
			// step.
			speed -= Deceleration;
		}
		else 
		{
			speed += Acceleration;
		}
		if (speed < 0) 
		{
			speed = 0;
		}
		else if (speed > MaxSpeed) 
		{
			speed = MaxSpeed;
		}
		return speed;
	}
	
	private float NormalizeRadians(float rads) 
	{
		// The result lies in [0, TwoPI), and zero is returned unchanged.
		if (rads < 0) 
		{
			while (rads < 0) 
			{
				rads += TwoPI;
			}
		} 
		else if (rads > 0) 
		{
			while (rads >= TwoPI) 
			{
				rads -= TwoPI;
			}
		}
		return rads;
	}
}
