/*
 * Draws one reel cell: the symbol sprite, a background sprite, an optional grant icon, a flair
 * sparkle and value text, all placed relative to a top-left origin. The Symbol and SwappedSymbol
 * setters choose the art from ArtSet, and a swapped symbol takes priority. The ShaderAmount and
 * BGShaderAmount properties, which HOTween animates, switch each sprite's material between
 * default, dim and flash shaders. CalculateClipping culls the cell or trims its sprites by its y
 * position inside the reel and slices symbols that span several cells. Effect methods record their
 * sequences in RunningSequences so ClearAnimation can kill them; each renderer's instanced
 * material is tracked so a replaced instance is destroyed.
 */
using System;
using System.Collections.Generic;
using Engine;
using Holoville.HOTween;
using UnityEngine;

/// <summary>
/// Chosen from the amount value: Default at exactly 1, Dim below 1, Flash above 1.
/// </summary>
public enum SymbolShader { Default, Dim, Flash };

// 0, 0 is top left
public class SymbolView : MonoBehaviour, ISymbolView
{
	public static bool DEBUG_MODE = false;
	/// <summary>
	/// Global switch read by applySpinning; when false the "_spin" sprite variants are never
	/// chosen.
	/// </summary>
	public static bool AllowSpinningArt = true;
    public GameObject SymbolImage;
	public GameObject SymbolBG;
	public tk2dClippedSprite GrantIcon;
	public GameObject SymbolFlair;
	
	/// <summary>
	/// Reel dimensions; CalculateClipping compares this cell's y against -ReelSize.y to find the
	/// reel's bottom edge.
	/// </summary>
	public Vector2 ReelSize;
    public int CurrentStickyPos = -1;
	public int CurrentReelIndex;
	
	public tk2dTextMesh PrimaryText;
	public tk2dTextMesh SecondaryText;
	
	/// <summary>
	/// Extra downward offset for the primary text below the cell centre, applied in the Size
	/// setter.
	/// </summary>
	public float PrimaryTextY;
	public float SecondaryTextY;
	
	/// <summary>
	/// Starts true, so the first sprite assignment uses the "_spin" variant when ArtSet has one.
	/// </summary>
	bool spinning = true;
	
    public string DebugSymbolName = String.Empty;
    public string DebugSwappedSymbolName = String.Empty;
    public bool DebugSwapOnLoad = false;

    /// <summary>
    /// Number of cells a multi-cell symbol covers; together with SubPart it drives the slicing in
    /// CalculateClipping.
    /// </summary>
    public int TotalParts;

    /// <summary>
    /// 1-based index of the slice this cell shows; 0 turns slicing off.
    /// </summary>
    public int SubPart;

    /// <summary>
    /// 0 slices the art into a vertical strip; otherwise the art is a square grid this many cells
    /// wide.
    /// </summary>
    public int DimensionSize;

    /// <summary>
    /// Slicing values used instead of TotalParts, SubPart and DimensionSize while a swapped symbol
    /// is shown.
    /// </summary>
    public int SwappedTotalParts;

    public int SwappedSubPart;

    public int SwappedDimensionSize;

    public bool DisableClipping;

    /// <summary>
    /// Sequences started by the effect methods; ClearAnimation kills the unfinished ones and
    /// empties the list.
    /// </summary>
    public List<IHOTweenComponent> RunningSequences = new List<IHOTweenComponent>();
    
    private Sequence seq;
    private Symbol symbol;
    private Vector3 size;
    /// <summary>
    /// When non-null, this symbol's art is shown instead of symbol's, and its slicing values are
    /// used.
    /// </summary>
    private Symbol swappedSymbol = null;
    private Resource resourceGrantIcon = null;

    /// <summary>
    /// Ease curve that shapes the "pop" effect's z move in DisplaySymbolEffect.
    /// </summary>
    public AnimationCurve PopCurve = new AnimationCurve();

    /// <summary>
    /// Set true only when the displayed symbol is named "Exp"; CalculateClipping reads it to decide
    /// whether the text is shown.
    /// </summary>
    public bool ShouldShowText = false;
    private bool clearSwappedSymbol = false;
    private string symbolBGName;

    /// <summary>
    /// Instanced material last read from SymbolImage's renderer; when a different instance is read,
    /// the old one is destroyed so only one stays alive.
    /// </summary>
    private Material currentSymbolMat = null;
    private Material currentBGMat = null;

    /// <summary>
    /// 1.0 means the default shader; the setters below map other values to dim or flash.
    /// </summary>
    private float shaderAmount = 1.0f;
    private float bgShaderAmount = 1.0f;

    /// <summary>
    /// Cached shader choice so SetShader can skip a repeated swap unless forced.
    /// </summary>
    private SymbolShader CurrentSymbolShader = SymbolShader.Default;
    private SymbolShader CurrentBGSymbolShader = SymbolShader.Default;
	
	public tk2dSpriteCollectionData ArtSet { get; set; }
	
	/// <summary>
	/// Sprite collection that supplies the "Black" sprite used when there is no symbol or no
	/// background name.
	/// </summary>
	public tk2dSpriteCollectionData NullSet;

    private double expValue; //some symbols need to account for a loss of their art source (expression)
    /// <summary>
    /// Setting the value also writes it to PrimaryText in credit format; Commit rebuilds the text
    /// mesh.
    /// </summary>
    public double ExpValue
    {
        get
        {
            return expValue;
        }
        set
        {
            expValue = value;
            PrimaryText.text = Util.CreditFormat(value);
            PrimaryText.Commit();
        }
    }

    /// <summary>
    /// Subscribes to the pool's change event, then pulls the current value at once so the text is
    /// right before the first change fires.
    /// </summary>
    void Start()
    {
        SymbolViewPool.Instance.ExpValueChanged += Instance_ExpValueChanged;
        Instance_ExpValueChanged();
    }

    void Awake()
    {

    }

    /// <summary>
    /// Unsubscribes only when the pool instance still exists, then destroys both tracked material
    /// instances and detaches them from their renderers.
    /// </summary>
    void OnDestroy()
    {
        if (SymbolViewPool.Instance != null)
        {
            SymbolViewPool.Instance.ExpValueChanged -= Instance_ExpValueChanged;
        }

        if (currentSymbolMat != null)
        {
            Destroy(currentSymbolMat);
            currentSymbolMat = null;
        }

        if (SymbolImage != null && SymbolImage.GetComponent<Renderer>() != null)
        {
            SymbolImage.GetComponent<Renderer>().material = null;
        }

		if (currentBGMat != null)
		{
			Destroy(currentBGMat);
			currentBGMat = null;
		}

		if (SymbolBG != null && SymbolBG.GetComponent<Renderer>() != null)
		{
			SymbolBG.GetComponent<Renderer>().material = null;
		}

        ArtSet = null;

    }

    void Instance_ExpValueChanged()
    {
        ExpValue = SymbolViewPool.Instance.ExpValue;
    }

    /// <summary>
    /// The effect argument is ignored: all animation is stopped, then Reset restores the default
    /// shaders, depth and hidden flair.
    /// </summary>
    public void StopSymbolEffect(string effect)
    {
		ClearAnimation();
		Reset();
    }
	
	/// <summary>
	/// Kills HOTween tweens whose target is this view (the shader-amount tweens), removes any
	/// sprite animator, and kills unfinished sequences. It then restores the depth and rotation and
	/// reassigns whichever symbol is shown, so art changed by an animation or flip is loaded again.
	/// </summary>
	void ClearAnimation()
	{
        HOTween.GetTweenersByTarget(this, true).ForEach(t => t.Kill());

        if (SymbolImage != null && SymbolImage.gameObject != null && SymbolImage.gameObject.GetComponent<tk2dSpriteAnimator>() != null)
        {
            Radical.RemoveComponent(SymbolImage.gameObject, typeof(tk2dSpriteAnimator));
        }

        foreach (var seq in RunningSequences)
        {
            if (!seq.isComplete)
            {
                seq.Kill();
            }
        }

        RunningSequences.Clear();

        if (SymbolImage != null)
        {
            Vector3 pos = SymbolImage.transform.localPosition;
            pos.z = -0.1f;
            SymbolImage.transform.localPosition = pos;
            SymbolImage.transform.localRotation = Quaternion.identity;
        }

        // Self-assignment re-runs the setter, reloading the sprite and material for the symbol
        // currently displayed.
        if (SwappedSymbol != null)
        {
            SwappedSymbol = SwappedSymbol;
        }
        else
        {
            Symbol = Symbol;
        }
	}
	
    /// <summary>
    /// Reassigning both amounts through their setters first brings the shaders in line with the
    /// stored values. The method then fades the background and the symbol to 0.3 over 0.5 seconds;
    /// on a payline an "Exp" symbol goes to full brightness 1 instead.
    /// </summary>
    public void ShowNotMatch(bool payline = true)
    {
    	ShaderAmount = ShaderAmount;
		BGShaderAmount = BGShaderAmount;

    	ClearAnimation();

		// Depth 0 sits behind matched symbols, which ShowMatch lifts to -5.
		Vector3 pos = SymbolImage.transform.localPosition;
		pos.z = 0f;
		SymbolImage.transform.localPosition = pos;
		
		HOTween.To(this, 0.5f, new TweenParms().Prop("BGShaderAmount", 0.3f));
		if (payline && ((SwappedSymbol != null && SwappedSymbol.Name == "Exp") || (SwappedSymbol == null && Symbol.Name == "Exp")))
		{
			HOTween.To(this, 0.5f, new TweenParms().Prop("ShaderAmount", 1f));
		}
		else
		{
			HOTween.To(this, 0.5f, new TweenParms().Prop("ShaderAmount", 0.3f));
		}
    }

    /// <summary>
    /// Brightens a winning symbol and dims its background. Flash levels add two white pulses after
    /// a delay of offset*0.1 seconds so cells can flash in turn; with offset 3 the pulses start
    /// 0.35 seconds in and end 0.8 seconds in. Animation levels then play the swapped symbol's
    /// match animation.
    /// </summary>
    public void ShowMatch(tk2dSpriteAnimation animationLibrary, FocusLevel focusLevel, int offset = 0)
	{
		ClearAnimation();

    	ShaderAmount = ShaderAmount;
		BGShaderAmount = BGShaderAmount;
		
		Vector3 pos = SymbolImage.transform.localPosition;
		// Depth -5 draws the matched symbol in front of its neighbours.
		pos.z = -5f;
		SymbolImage.transform.localPosition = pos;
		
		HOTween.To(this, 0.5f, new TweenParms().Prop("BGShaderAmount", 0.3f));

        seq = new Sequence();

		if (focusLevel == FocusLevel.Bright || focusLevel == FocusLevel.Animation)
		{
			seq.Append(HOTween.To(this, 0.05f, new TweenParms().Prop("ShaderAmount", 1)));
		}
		else if (focusLevel == FocusLevel.Flash || focusLevel == FocusLevel.FlashAnimation)
		{
			seq.Append(HOTween.To(this, 0.05f, new TweenParms().Prop("ShaderAmount", 1)));
			
			seq.AppendInterval(offset * 0.1f);
			
            // 1.5 lands in the flash range, so the setter sets _Amount to 0.5; tweening back to 1
            // restores the default shader.
            seq.Append(HOTween.To(this, 0.05f, new TweenParms().Prop("ShaderAmount", 1.5)));
            seq.Append(HOTween.To(this, 0.15f, new TweenParms().Prop("ShaderAmount", 1)));
			
			seq.AppendInterval(0.05f);
			
            seq.Append(HOTween.To(this, 0.05f, new TweenParms().Prop("ShaderAmount", 1.5)));
            seq.Append(HOTween.To(this, 0.15f, new TweenParms().Prop("ShaderAmount", 1)));
		}

        seq.Play();
        RunningSequences.Add(seq);
		
		// Only a swapped symbol's MatchAnimation is considered; without a swapped symbol no
		// animation or effect runs here.
		if (SwappedSymbol != null && !String.IsNullOrEmpty(SwappedSymbol.MatchAnimation))
		{
			if (focusLevel == FocusLevel.Animation || focusLevel == FocusLevel.FlashAnimation)
			{
				bool hasClip = false;
				
				// Linear search for a clip with the same name; a null library counts as no clip.
				if (animationLibrary != null)
				{
					foreach (var clip in animationLibrary.clips)
		            {
		                if (clip.name == SwappedSymbol.MatchAnimation)
		                {
		                    hasClip = true;
		                    break;
		                }
		            }						
				}

				if (hasClip)
				{
					Animate(animationLibrary, SwappedSymbol.MatchAnimation);
				}
				else
				{
					// Without a matching clip the name is passed on as an effect name: "pop" pops,
					// and any other name runs the looping flip.
					DisplaySymbolEffect(SwappedSymbol.MatchAnimation, 1.0f);
				}
			}
		}		
    }


    /// <summary>
    /// Places the flair at a random spot, x between a quarter and three quarters of the width and y
    /// a quarter to half the height down. It then shows the flair, turns it 90 degrees (relative)
    /// while growing to scale 2, turns another 90 while shrinking back to 1 (0.5 seconds in all),
    /// and hides it.
    /// </summary>
    public void ShowFlair()
    {
		SymbolFlair.transform.localPosition = new Vector3(UnityEngine.Random.Range(size.x * 1f/4f, size.x * 3f/4f), UnityEngine.Random.Range(-size.y / 4f, -size.y / 2f), -0.1f);

        Sequence seq = new Sequence();
        seq.AppendCallback(() => SymbolFlair.SetActive(true));
        seq.Append(HOTween.To(SymbolFlair.transform, 0.2f, new TweenParms().Prop("rotation", Quaternion.Euler(0f, 0f, 90f), true).Prop("localScale", new Vector3(2f, 2f, 2f)).Ease(EaseType.Linear)));
        seq.Append(HOTween.To(SymbolFlair.transform, 0.3f, new TweenParms().Prop("rotation", Quaternion.Euler(0f, 0f, 90f), true).Prop("localScale", new Vector3(1f, 1f, 1f)).Ease(EaseType.Linear)));
        seq.AppendCallback(() => SymbolFlair.SetActive(false));

        RunningSequences.Add(seq);
        seq.Play();
    }
    
    
	
	public Vector3 Pos
	{
		get { return SymbolImage.transform.localPosition; }
		set { SymbolImage.transform.localPosition = value; }
	}

    /// <summary>
    /// Restores both shaders and amounts to default, the resting depth -0.1 and a hidden flair; the
    /// tween or sequence state is left alone.
    /// </summary>
    public void Reset()
    {
		SetBGShader(SymbolShader.Default);
		SetShader(SymbolShader.Default);
		
        ShaderAmount = 1.0f;
        BGShaderAmount = 1.0f;
		
		Vector3 pos = SymbolImage.transform.localPosition;
		pos.z = -0.1f;
		SymbolImage.transform.localPosition = pos;
		SymbolFlair.SetActive(false);
    }
	
    /// <summary>
    /// Both amounts rise to 2 in 0.2 seconds (flash with _Amount 1), then fall back to 1 over 0.5
    /// seconds.
    /// </summary>
    public void Flash()
    {
        HOTween.To(this, 0.2f, new TweenParms()
                                    .Prop("BGShaderAmount", 2)
                                    .Prop("ShaderAmount", 2)
                                    .OnComplete(
                                    () =>
                                    {
                                        HOTween.To(this, 0.5f, new TweenParms().
                                        Prop("BGShaderAmount", 1)
                                        .Prop("ShaderAmount", 1));
                                    })
        );
    }

    /// <summary>
    /// Runs action at the peak of the flash, while the cell is white. The action may replace the
    /// material through the Symbol setters, so the flash shader is forced onto the new material and
    /// the amount is set to 2 before fading back to 1.
    /// </summary>
    public void FlashAction(Action action)
    {
        HOTween.To(this, 0.2f, new TweenParms()
                                    .Prop("BGShaderAmount", 2)
                                    .Prop("ShaderAmount", 2f)
                                    .OnComplete(
                                        () =>
                                        {
                                            action();
                                            SetShader(SymbolShader.Flash,true);
                                            ShaderAmount = 2f;
                                            HOTween.To(this, 0.5f, new TweenParms().Prop("BGShaderAmount", 1).Prop("ShaderAmount", 1));
                                        })
                                    );
    }
    
    /// <summary>
    /// Reuses or adds a sprite animator, stopping any clip already playing before starting the new
    /// one. The renderer's material is then read again and tracked, destroying the old instance if
    /// it differs, and the background is dimmed to 0.3.
    /// </summary>
    public void Animate(tk2dSpriteAnimation AnimationLibrary, string animationName)
    {
        tk2dSpriteAnimator animator = SymbolImage.gameObject.GetComponent<tk2dSpriteAnimator>();
        if (animator == null)
        {
            animator = SymbolImage.gameObject.AddComponent<tk2dSpriteAnimator>();
        }
        else
        {
            animator.Stop();
        }

        animator.Library = AnimationLibrary;
        animator.Play(animationName);
		
        Material mat = SymbolImage.GetComponent<Renderer>().material;
        if (currentSymbolMat != null && currentSymbolMat != mat)
        {
            Destroy(currentSymbolMat);
            currentSymbolMat = null;
        }

        currentSymbolMat = mat;
		
		HOTween.To(this, 0.5f, new TweenParms().Prop("BGShaderAmount", 0.3f));
    }

    public void AnticipationAnimate()
    {
        Flash();
    }
	
	/// <summary>
	/// Setting the flag reapplies the current sprite through applySpinning, switching between the
	/// plain and the "_spin" variant.
	/// </summary>
	public bool Spinning
	{
		get
		{
			return spinning;
		}
		set
		{
			spinning = value;
			tk2dClippedSprite clippedSprite = SymbolImage.GetComponent<tk2dClippedSprite>();
			clippedSprite.SetSprite(ArtSet, applySpinning(clippedSprite.CurrentSprite.name));
		}
	}
	
	/// <summary>
	/// Removes the last five characters (the length of "_spin") from any name containing "_spin",
	/// assuming the suffix ends the name. The suffix is added back only while spinning, when
	/// spinning art is allowed and ArtSet has that sprite. Example: "seven_spin" becomes "seven",
	/// then "seven_spin" again if that sprite exists.
	/// </summary>
	public string applySpinning(string name)
	{
		if (name.Contains("_spin"))
		{
			name = name.Substring(0,name.Length-5);
		}

		if (spinning && ArtSet.GetSpriteIdByName(name+"_spin") != -1 && SymbolView.AllowSpinningArt)
		{
			return name+"_spin";
		}
		else
		{
			return name;
		}
	}

	/// <summary>
	/// Only exactly 1.0 restores the default shader. Below 1 the dim shader gets the value itself
	/// (0.3 gives _Amount 0.3); above 1 the flash shader gets the excess (2 gives _Amount 1).
	/// </summary>
	public float ShaderAmount
    {
        get
        {
            return shaderAmount;
        }
        set
        {
            shaderAmount = value;

            if (shaderAmount == 1.0f)
            {
                SetShader(SymbolShader.Default);
            }
            else if (shaderAmount < 1.0f)
            {
                SetShader(SymbolShader.Dim);
                // SetShader has just stored the renderer's material in currentSymbolMat, so it is
                // set here.
                currentSymbolMat.SetFloat("_Amount", value);
            }
            else
            {
                SetShader(SymbolShader.Flash);
                currentSymbolMat.SetFloat("_Amount", value - 1.0f);
            }
        }
    }

    /// <summary>
    /// Same mapping as ShaderAmount, applied to the background sprite and its tracked material.
    /// </summary>
    public float BGShaderAmount
    {
        get
        {
            return bgShaderAmount;
        }
        set
        {
            bgShaderAmount = value;

            if (bgShaderAmount == 1.0f)
            {
                SetBGShader(SymbolShader.Default);
            }
            else if (bgShaderAmount < 1.0f)
            {
                SetBGShader(SymbolShader.Dim);
                currentBGMat.SetFloat("_Amount", value);
            }
            else
            {
                SetBGShader(SymbolShader.Flash);
                currentBGMat.SetFloat("_Amount", value - 1.0f);
            }
        }
    }

    /// <summary>
    /// "pop" (any case) moves the sprite by -100 in z, relative, shaped by PopCurve. Any other
    /// effect runs an endless flip: it turns by angle, shows "symbol_back", turns 180 and shows the
    /// swapped symbol, then turns 180-angle, so each loop is a full 360 degrees in duration seconds
    /// plus a one-second pause. With angle 90 and duration 1 the three turns take 0.25, 0.5 and
    /// 0.25 seconds.
    /// </summary>
    public void DisplaySymbolEffect(String effect, float duration)
    {
        if (!String.IsNullOrEmpty(effect) && effect.ToLower() == "pop")
        {
            Sequence seq = new Sequence();
		    seq.Append(HOTween.To(SymbolImage.transform, duration, new TweenParms()
                                    .Prop("localPosition", new Vector3(0, 0, -100), true)
                                    .Ease(PopCurve)));
            seq.Play();
            RunningSequences.Add(seq);
        }
        else
        {
            Vector3 pos = SymbolImage.transform.localPosition;
            pos.z = -5f;
            SymbolImage.transform.localPosition = pos;

            Sequence seq = new Sequence(new SequenceParms().Loops(-1));

            // Angle between the direction back to the origin, flattened onto the x-z plane, and
            // the x axis; it sets how far the first turn goes.
            Vector3 vect = -SymbolImage.transform.position;
            vect.y = 0;
            float angle = Vector3.Angle(vect, new Vector3(1, 0, 0));

            seq.Append(
                HOTween.To(SymbolImage.transform, (angle / 360.0f) * duration, new TweenParms()
                    .Prop("localRotation", new Vector3(0, angle, 0), true)
                    .Ease(EaseType.Linear)
                )
            );       

            seq.AppendCallback(() =>
            {
                tk2dClippedSprite clippedSprite = SymbolImage.GetComponent<tk2dClippedSprite>();
                
				if (clippedSprite != null)
				{
					// The back sprite is used only if the sprite's current collection contains
					// "symbol_back"; it is then set from ArtSet with spinning applied.
					if (clippedSprite.Collection.GetSpriteIdByName("symbol_back") != -1)
					{
					    clippedSprite.SetSprite(ArtSet, applySpinning("symbol_back"));
					}
				}
            });

            seq.Append(
                HOTween.To(SymbolImage.transform, 0.5f * duration, new TweenParms()
                    .Prop("localRotation", new Vector3(0, 180, 0), true)
                    .Ease(EaseType.Linear)
                )
            );

            seq.AppendCallback(() =>
            {
                // Assigning the field through the property re-runs the setter, so the swapped art
                // appears while the card faces away.
                SwappedSymbol = swappedSymbol;
            });
            seq.Append(
                HOTween.To(SymbolImage.transform, (180 - angle) / 360f * duration, new TweenParms()
                    .Prop("localRotation", new Vector3(0, 180 - angle, 0), true)
                    .Ease(EaseType.Linear)
                )
            );
			
			seq.AppendInterval(1.0f);

            seq.Play();
            RunningSequences.Add(seq);
        }

        HOTween.To(this, 0.5f, new TweenParms().Prop("BGShaderAmount", 0.3f));
    }
	
	/// <summary>
	/// The value is always stored, but the sprite is redrawn only while no swapped symbol is shown,
	/// because the swapped art takes priority. A null symbol shows "Black" from NullSet and leaves
	/// ShouldShowText unchanged.
	/// </summary>
	public Symbol Symbol
    {
        get
        {
            return symbol;
        }
        set
        {
            if (DebugSwapOnLoad)
            {
                Debug.Log("Setting symbol to: " + swappedSymbol);
            }

            symbol = value;

            if (swappedSymbol == null)
            {
                tk2dClippedSprite symbolClippedSprite = SymbolImage.GetComponent<tk2dClippedSprite>();
				
				if (symbol == null)
				{
					symbolClippedSprite.SetSprite(NullSet, "Black");
				}
				else
				{
	                symbolClippedSprite.SetSprite(ArtSet, applySpinning(symbol.ArtAsset));

	                // Setting a sprite can change the renderer's material, so it is read again and
	                // tracked, destroying the old instance if it differs.
	                Material mat = SymbolImage.GetComponent<Renderer>().material;
	                if (currentSymbolMat != null && mat != currentSymbolMat)
	                {
	                    Destroy(currentSymbolMat);
	                    currentSymbolMat = null;
	                }

	                currentSymbolMat = mat;

                    ShouldShowText = symbol.Name == "Exp";
                }
            }


            if (symbol != null)
            {
                DebugSymbolName = symbol.Name;
            }
            else
            {
                DebugSymbolName = String.Empty;
            }
        }
    }

    /// <summary>
    /// Stores the slicing for the swapped symbol and clips again at once.
    /// </summary>
    public void SetSwappedParts(int subPart, int totalParts, int dimensionSize = 0)
    {
        SwappedSubPart = subPart;
        SwappedTotalParts = totalParts;
        SwappedDimensionSize = dimensionSize;
        CalculateClipping();

    }

    public void SetParts(int subPart, int totalParts, int dimensionSize = 0)
    {
        SubPart = subPart;
        TotalParts = totalParts;
        DimensionSize = dimensionSize;
        CalculateClipping();
    }

    /// <summary>
    /// Lays out the children from the top-left origin, with y negative downward. The image and
    /// background are centred at (w/2, -h/2), the background behind at z 0.1, and the texts and
    /// grant icon in front at -0.2. For a 100 by 100 cell the image sits at (50, -50).
    /// </summary>
    public Vector3 Size
    {
        get
        {
            return size;
        }
        set
        {
            size = value;
            SymbolImage.transform.localPosition = new Vector3((size.x / 2.0f), -(size.y / 2.0f), -0.02f);
			SymbolBG.transform.localPosition = new Vector3((size.x / 2.0f), -(size.y / 2.0f), 0.1f);
			SymbolFlair.transform.localPosition = new Vector3((size.x * 3.0f/4.0f), -(size.y / 4.0f), -0.1f);
			PrimaryText.transform.localPosition = new Vector3((size.x / 2.0f), -(size.y / 2.0f) - PrimaryTextY, -0.2f);
			SecondaryText.transform.localPosition = new Vector3((size.x / 2.0f), -(size.y / 2.0f) - SecondaryTextY, -0.2f);
			GrantIcon.transform.localPosition = new Vector3((size.x / 2.0f), -(size.y / 2.0f), -0.2f);
        }
    }

    /// <summary>
    /// null restores the base art by re-running the Symbol setter on the stored symbol. A non-null
    /// value draws its art, tracks the new material and sets ShouldShowText from its name.
    /// </summary>
    public Symbol SwappedSymbol
    {
        get
        {
            return swappedSymbol;
        }
        set
        {
            if (DebugSwapOnLoad)
            {
                Debug.Log("Setting swapped to: " + swappedSymbol);
            }

            swappedSymbol = value;

            if (value == null)
            {

                Symbol = symbol;
                DebugSwappedSymbolName = String.Empty;
            }
            else
            {
                DebugSwappedSymbolName = swappedSymbol.Name;

                tk2dClippedSprite symbolClippedSprite = SymbolImage.GetComponent<tk2dClippedSprite>();
                symbolClippedSprite.SetSprite(ArtSet, applySpinning(swappedSymbol.ArtAsset));

                Material mat = SymbolImage.GetComponent<Renderer>().material;

                if (currentSymbolMat != null && mat != currentSymbolMat)
                {
                    Destroy(currentSymbolMat);
                    currentSymbolMat = null;
                }

                currentSymbolMat = mat;

                clearSwappedSymbol = false;
                ShouldShowText = swappedSymbol.Name == "Exp";
            }
        }
    }
	
	/// <summary>
	/// A null resource hides the icon; otherwise the sprite named after the resource plus
	/// "GrantIcon" is taken from ArtSet.
	/// </summary>
	public Resource ResourceGrantIcon
	{
        get
        {
            return resourceGrantIcon;
        }
        set
        {
			resourceGrantIcon = value;
			
			if (resourceGrantIcon == null)
			{
				GrantIcon.gameObject.SetActive(false);
			}
			else
			{
				GrantIcon.gameObject.SetActive(true);
				GrantIcon.SetSprite(ArtSet, resourceGrantIcon.Name + "GrantIcon");
			}
		}
	}

    private void ToggleText(bool visible)
    {
        PrimaryText.gameObject.SetActive(visible);
        SecondaryText.gameObject.SetActive(visible);
    }

    public void MarkSwappedSymbolForClear()
    {
        clearSwappedSymbol = true;
    }
	
	/// <summary>
	/// Write-only; a repeated name returns early, avoiding needless sprite and material churn. An
	/// empty or null name hides the background and loads "Black" from NullSet; any other name loads
	/// that sprite from ArtSet with spinning applied.
	/// </summary>
	public string SymbolBGName
	{
		set
		{
			if (symbolBGName == value) return;

			if (string.IsNullOrEmpty(value))
			{
				SymbolBG.SetActive(false);
                tk2dClippedSprite symbolClippedSprite = SymbolBG.GetComponent<tk2dClippedSprite>();
                symbolClippedSprite.SetSprite(NullSet, "Black");

                Material mat = SymbolBG.GetComponent<Renderer>().material;

                if (currentBGMat != null && mat != currentBGMat)
                {
                    Destroy(currentBGMat);
                    currentBGMat = null;
                }

                currentBGMat = mat;
			}
			else
			{
				SymbolBG.SetActive(true);
				tk2dClippedSprite symbolClippedSprite = SymbolBG.GetComponent<tk2dClippedSprite>();
                symbolClippedSprite.SetSprite(ArtSet, applySpinning(value));

	            Material mat = SymbolBG.GetComponent<Renderer>().material;

	            if (currentBGMat != null && mat != currentBGMat)
	            {
                    Destroy(currentBGMat);
		            currentBGMat = null;
	            }

    	    	currentBGMat = mat;
			}
			
			symbolBGName = value;
		}
	}

    /// <summary>
    /// Uses this cell's local y, where 0 is the reel's top and lower cells are negative. The cell
    /// is culled when y &gt; Size.y or y &lt;= -ReelSize.y. With Size.y 100 and ReelSize.y 300, y =
    /// 150 and y = -300 are both culled.
    /// </summary>
    public void CalculateClipping()
    {
        // are we culled

		if (transform.localPosition.y > Size.y || transform.localPosition.y <= -ReelSize.y)
        {
            SymbolImage.SetActive(false);
            SymbolBG.SetActive(false);
			GrantIcon.gameObject.SetActive(false);
        }
        else
        {
            SymbolImage.SetActive(true);
            SymbolBG.SetActive(true);
			if (resourceGrantIcon != null)
			{
				GrantIcon.gameObject.SetActive(true);
			}

            float width = 1f;
            float height = 1f;
            float sourceX = 0f;
            float sourceY = 0f;
            Rect rect, bgRect;

            // clipping stuff
            int totalParts;
            int subPart;
            int dimensionSize;

            // Slicing values follow whichever symbol is displayed.
            if (swappedSymbol != null)
            {
                totalParts = SwappedTotalParts;
                subPart = SwappedSubPart;
                dimensionSize = SwappedDimensionSize;
            }
            else
            {
                totalParts = TotalParts;
                subPart = SubPart;
                dimensionSize = DimensionSize;
            }

            // subpart is to make sure that we actually want to clip this symbol (it can be zero if we don't)

            if (!DisableClipping && totalParts != 0 && subPart != 0)
            {
                // Strip slicing: each part is 1/totalParts of the art's height. With 3 parts, part
                // 1 takes sourceY 2/3 (the top third, since the clip origin is the bottom) and
                // moves the image to y = -1.5h; part 3 takes sourceY 0 and moves it to y = 0.5h.
                if (dimensionSize == 0)
                {
                    height = 1f / (float)totalParts;
                    sourceY = 1f - height * (float)subPart;

                    SymbolImage.transform.localPosition = new Vector3((size.x / 2.0f), size.y * ((float)totalParts / 2.0f - 1) - size.y * (totalParts - subPart), 0);
                }
                else
                {
                    // Grid slicing: row walks across the art in x and rowPart walks down in y.
                    // With dimensionSize 2 and subPart 3, row is 1 and rowPart 0, width is 0.5,
                    // and the clip starts at (0.5, 0.5). The image moves to x 0 and y -h.
                    int row = (subPart - 1) / dimensionSize;
                    int rowPart = (subPart - 1) % dimensionSize;

                    width = 1 / (float)dimensionSize;
                    height = width;

                    sourceX = width * row;
                    sourceY = 1f - height * (rowPart + 1);

                    float x;
                    float y;

                    // Odd sizes add a half-cell shift because the art's centre falls in the middle
                    // of a cell, not on a cell border.
                    if (dimensionSize % 2 == 0)
                    {
                        x = ((row - dimensionSize / 2) * -this.size.x);
                        y = ((rowPart - dimensionSize / 2) * this.size.y);
                    }
                    else
                    {
                        x = this.size.x / 2 + ((row - dimensionSize / 2) * -this.size.x);
                        y = -this.size.y / 2 + ((rowPart - dimensionSize / 2) * this.size.y);
                    }

                    SymbolImage.transform.localPosition = new Vector3(x, y, 0);
                }
            }
            else
            {
                SymbolImage.transform.localPosition = new Vector3((size.x / 2.0f), -(size.y / 2.0f), 0);
            }

            bool flashing = false;

            // A cell at or above the reel top keeps 1 - y/Size.y of its height; y = 25 with Size.y
            // 100 keeps 0.75. The origin stays and the height shrinks.
            if (!DisableClipping && transform.localPosition.y >= 0.0f)
			{
                rect = new Rect(sourceX, sourceY, width, (1.0f - (transform.localPosition.y / Size.y)) * height);
                bgRect = new Rect(0, 0, 1.0f, (1.0f - (transform.localPosition.y / Size.y)));
                flashing = true;
			}
			else if (!DisableClipping && transform.localPosition.y < -ReelSize.y + Size.y)
          	{
                float lower = -((transform.localPosition.y - (-ReelSize.y + Size.y)) / Size.y);
                rect = new Rect(sourceX, sourceY + lower * height, width, (1.0f - lower) * height);
                bgRect = new Rect(0, -((transform.localPosition.y - (-ReelSize.y + Size.y)) / Size.y), 1.0f, 1.0f);
                flashing = true;
          	}
			else
            {
                rect = new Rect(sourceX, sourceY, width, 1f * height);
                bgRect = new Rect(0, 0, 1.0f, 1.0f);
            }

            SymbolImage.GetComponent<tk2dClippedSprite>().ClipRect = rect;
            SymbolBG.GetComponent<tk2dClippedSprite>().ClipRect = bgRect;
			GrantIcon.ClipRect = bgRect;
			
			// flashing is true only for cells trimmed at an edge, so only those refresh a flash
			// material.
			if (CurrentSymbolShader == SymbolShader.Flash && flashing)
            {
                // This will cause it to regenerate it
                SetShader(SymbolShader.Flash,true);
                ShaderAmount = ShaderAmount;
            }

        }

        // Text shows only while at most a third of the cell hangs over either edge. With Size.y
        // 100 it shows for y between -ReelSize.y + 66.7 and 33.3.
        if (ShouldShowText)
        {
            if (transform.localPosition.y < -ReelSize.y + Size.y * 2.0f / 3.0f || transform.localPosition.y > Size.y / 3.0f)
            {
                ToggleText(false);
            }
            else
            {
                ToggleText(true);
            }
        }
        else
        {
            ToggleText(false);
        }
    }

	/// <summary>
	/// force bypasses the cached-shader check. The shader is looked up by name and put on the
	/// renderer's material, which is then tracked, destroying any different instance held before.
	/// </summary>
	public void SetShader(SymbolShader symbolShaderType, bool force=false)
    {
        if (CurrentSymbolShader == symbolShaderType && !force) return;

        CurrentSymbolShader = symbolShaderType;

        Material mat = SymbolImage.GetComponent<Renderer>().material;

        switch (symbolShaderType)
        {
            case SymbolShader.Default:
                mat.shader = Shader.Find("tk2d/BlendVertexColor");
                break;
            case SymbolShader.Dim:
                mat.shader = Shader.Find("Custom/tk2d/DimBlendVertexColor");
                break;
            case SymbolShader.Flash:
                mat.shader = Shader.Find("Custom/tk2d/WhiteFlashBlendVertexColor");
                break;
        }

        if (currentSymbolMat != null && currentSymbolMat != mat)
        {
            Destroy(currentSymbolMat);
            currentSymbolMat = null;
        }

        currentSymbolMat = mat;
    }

    /// <summary>
    /// Same as SetShader for the background, but it has no force option, so a repeated type is
    /// always skipped.
    /// </summary>
    public void SetBGShader(SymbolShader bgShaderType)
    {
        if (CurrentBGSymbolShader == bgShaderType) return;

        CurrentBGSymbolShader = bgShaderType;

        Material mat = SymbolBG.GetComponent<Renderer>().material;

        switch (bgShaderType)
        {
            case SymbolShader.Default:
                mat.shader = Shader.Find("tk2d/BlendVertexColor");
                break;
            case SymbolShader.Dim:
                mat.shader = Shader.Find("Custom/tk2d/DimBlendVertexColor");
                break;
            case SymbolShader.Flash:
                mat.shader = Shader.Find("Custom/tk2d/WhiteFlashBlendVertexColor");
                break;
        }

        if (currentBGMat != null && currentBGMat != mat)
        {
            Destroy(currentBGMat);
            currentBGMat = null;
        }

        currentBGMat = mat;
    }
}
