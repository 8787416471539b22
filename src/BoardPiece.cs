/*
 * Base for every grid piece: it stores grid position, owning holder, lit state, a delayed
 * lighten-animation timer and one pending strike effect. SetLighten records the earliest requested
 * delay, Update counts it down each frame and calls UpdateAnimationState when it runs out, and
 * subclasses override that hook to drive their Animator. A strike is kept only when its source
 * delay is the earliest so far, and is spawned once the countdown is at or below the parent
 * Board's delayBetweanLightningAndEffect. SetApplicationModel must run before a strike is spawned,
 * because CreateStrikeEffect plays its sound through that model.
 */
using UnityEngine;

public abstract class BoardPiece : MonoBehaviour
{
	protected int posX = -1;
	protected int posY = -1;

	protected BoardPieceHolder parent;

	protected bool lighten = false;
	protected bool wasLightenBefore = false;
	protected bool freezed = false;
	/// <summary>
	/// Negative means no animation is pending; Update counts positive values down and sets this
	/// back to -1 when they expire.
	/// </summary>
	protected float lightenAnimationDelayTimeLeft = -1.0f;

	protected bool isStrikeAnimation = false;
	protected bool hasStrike = false;
	protected float strikeFromDelayTime = 0.0f;
	protected GameObject strikeEffect;
	protected int strikeFromX, strikeFromY;
	protected AudioClip strikeSound;

	protected ApplicationModel applicationModel;
	protected bool isSmallScreenDevice;

	public void SetApplicationModel(ApplicationModel appModel)
    {
        this.applicationModel = appModel;
        isSmallScreenDevice = appModel.IsSmallScreenDevice();
    }


    public void SetPosOnGrid(int x, int y)
    {
        posX = x;
        posY = y;
    }

    public int GetPosOnGridX()
    {
        return posX;
    }

    public int GetPosOnGridY()
    {
        return posY;
    }

    public virtual void SetParent(BoardPieceHolder parent)
    {
        this.parent = parent;
    }

    public BoardPieceHolder GetParent()
    {
        return parent;
    }

    public virtual bool IsMovable()
    {
        return true;
    }

    public virtual void Freeze(bool silentMode = false)
    {
        freezed = true;
    }

    public virtual void UnFreeze(bool silentMode = false)
    {
        freezed = false;
    }

    public void ResizeBoxCollider(float sizeFactorX, float sizeFactorY)
    {
        BoxCollider collider = GetComponent<BoxCollider>();
        Vector3 size = collider.size;
        collider.size = new Vector3(size.x * sizeFactorX, size.y * sizeFactorY, size.z);
    }

    public void SaveLightenValue()
    {
        wasLightenBefore = lighten;
    }

    public void SetWasLightenBefore(bool lightenBefore)
    {
        wasLightenBefore = lightenBefore;
    }


    public virtual bool WasLightenBefore()
    {
        return wasLightenBefore;
    }

    /// <summary>
    /// Changes the lit flag without touching the delay timer, so no animation is scheduled; returns
    /// whether the value actually changed.
    /// </summary>
    public virtual bool SetLightenSilent(bool lighten)
    {
        bool hasChanged = false;
        if (lighten != this.lighten)
            hasChanged = true;

        this.lighten = lighten;

        return hasChanged;
    }

    /// <summary>
    /// The timer always keeps the smallest delay asked for: with 0.5 pending, a call with 0.2 sets
    /// 0.2, and a later 0.8 leaves it at 0.2. Returns true when the lit state changes, or when an
    /// already lit piece gets an earlier delay; when unlighting, a shorter delay is stored but only
    /// a state change returns true.
    /// </summary>
    public virtual bool SetLighten(bool lighten, float delayTime)
    {
        if (lighten == true)
        {
            if (this.lighten)
            {
                if (delayTime < lightenAnimationDelayTimeLeft || lightenAnimationDelayTimeLeft < 0)
                {
                    lightenAnimationDelayTimeLeft = delayTime;
                    return true;
                }
                return false;
            }
            else
            {
                if (delayTime < lightenAnimationDelayTimeLeft || lightenAnimationDelayTimeLeft < 0)
                {
                    lightenAnimationDelayTimeLeft = delayTime;
                }
                this.lighten = true;
                return true;
            }
        }
        else
        {
            if (delayTime < lightenAnimationDelayTimeLeft || lightenAnimationDelayTimeLeft < 0)
            {
                lightenAnimationDelayTimeLeft = delayTime;
            }
            if (this.lighten)
            {
                this.lighten = false;
                return true;
            }
            return false;
        }
        
    }

    /// <summary>
    /// Drops any pending delay and applies the current lit state to the animation at once.
    /// </summary>
    public virtual void SkipAnimation()
    {
        lightenAnimationDelayTimeLeft = -1;
        UpdateAnimationState();
    }

    public virtual bool IsLighten()
    {
        return lighten;
    }

    public abstract BoardPieceType GetBoardPieceType();

    public virtual void UpdateAnimationState()
    {
    }

    /// <summary>
    /// A timer of exactly zero or below counts as not waiting.
    /// </summary>
    public virtual bool IsAnimationWaiting()
    {
        return lightenAnimationDelayTimeLeft > 0;
    }

    public void Reset()
    {
        lightenAnimationDelayTimeLeft = -1;
    }

    // Update is called once per frame
    public virtual void Update()
    {
        // A timer of 0.1 with 0.05-second frames reaches 0 on the second frame, is reset to -1 and
        // triggers the animation in that same frame.
        if (lightenAnimationDelayTimeLeft >= 0)
        {
            lightenAnimationDelayTimeLeft -= Time.deltaTime;
            if (lightenAnimationDelayTimeLeft <= 0)
            {
                lightenAnimationDelayTimeLeft = -1;
                UpdateAnimationState();
            }
        }

        // Strikes are only shown under a Board, since the source position and effect delay both
        // come from it.
        if (hasStrike && parent.GetBoardPieceHolderType() == BoardPieceHolderType.Board)
        {
            if (lightenAnimationDelayTimeLeft <= (parent as Board).delayBetweanLightningAndEffect)
            {
                CreateStrikeEffect();
                hasStrike = false;
            }
        }
    }
    
    protected void CreateStrikeEffect()
    {
        if (strikeEffect)
        {
            // The effect starts at the source cell, flattened to z 0, and is aimed at this piece.
            Vector3 pos = (parent as Board).GetPiecePosition(strikeFromX, strikeFromY);
            pos.z = 0;
            var strikeImpact = Object.Instantiate(strikeEffect, pos, Quaternion.identity);
            EffectSettings effectSettings = strikeImpact.GetComponent<EffectSettings>();
            effectSettings.Target = gameObject;
            Renderer[] renderers = strikeImpact.GetComponentsInChildren<Renderer>();
            foreach (Renderer renderer in renderers)
            {
                renderer.sortingLayerName = "Effects";
            }
            applicationModel.PlaySound(strikeSound);
        }
    }

    /// <summary>
    /// After clearing, hasStrike is false, so SetStrike accepts the next strike whatever its delay.
    /// </summary>
    public void ClearStrike()
    {
        hasStrike = false;
        strikeEffect = null;
        strikeFromDelayTime = -1;
    }

    public void SetStrike(GameObject effect, int fromX, int fromY, float fromDelayTime, AudioClip sound)
    {
        // Among several strikes hitting this piece, the one whose source lights earliest wins.
        if (hasStrike == false || fromDelayTime < strikeFromDelayTime)
        {
            strikeEffect = effect;
            hasStrike = true;
            strikeFromDelayTime = fromDelayTime;
            strikeFromX = fromX;
            strikeFromY = fromY;
            strikeSound = sound;
        }
    }    
}
