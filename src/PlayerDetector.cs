/*
 * Shows an enemy's detection range and progress with a sphere collision shape and two sprites.
 * `_Ready` subscribes to the parent's state changes, which set the fill sprite's visibility, both
 * colors and an initial fill size. Each physics tick then scales the visible fill to the state's
 * progress fraction times the matching radius. `SetChase` swaps the shape and outer sprite between
 * the normal and chase radii.
 */
using Godot;

public partial class PlayerDetector : CollisionShape3D
{
    [ExportGroup("References")]
    [Export] private Enemy _parent;
    [Export] private Sprite3D _sprite, _fillSprite;
    [ExportGroup("Radius Settings")]
    [Export] private float _detectionRadius, _chaseDetectionRadius;
    [ExportGroup("Colors")]
    [Export] private Color _searchingColor, _chasingColor, _alarmedColor;
    [Export] private float _rangeSpriteAlpha = 0.05f;

    private SphereShape3D _shape;

    public override void _Ready()
	{
        // The shape must be a `SphereShape3D`, or `_shape` is null and `SetChase` throws.
        _shape = Shape as SphereShape3D;

        _fillSprite.Visible = false;

        // The fill stays hidden until the parent reports its first state change.
        _parent.OnStateChanged += OnStateChanged;
    }

    public void SetChase(bool state)
    {
        float radius = state ? _chaseDetectionRadius : _detectionRadius;
        _shape.Radius = radius;
        _sprite.Scale = new Vector3(radius, 1, radius);
    }

    public override void _PhysicsProcess(double delta)
    {
        if (!_fillSprite.Visible)
        {
            return;
        }

        switch(_parent.State)
        {
            case EnemyState.Searching:
                SetSpriteSize(_fillSprite, _detectionRadius, (float)_parent.DetectionPercentage);
                break;
            case EnemyState.Chasing:
                SetSpriteSize(_fillSprite, _chaseDetectionRadius, (float)_parent.CatchPercentage);
                break;
            case EnemyState.Alarmed:
                // The alarmed fill shrinks as `AlarmedPercentage` grows, so at 0.25 it spans 0.75
                // of the chase radius.
                SetSpriteSize(_fillSprite, _chaseDetectionRadius, (float)(1f - _parent.AlarmedPercentage));
                break;
            case EnemyState.Distracted:
                SetSpriteSize(_fillSprite, _detectionRadius, (float)_parent.DistractedPercentage);
                break;
        }
    }

    private void SetSpriteSize(Sprite3D sprite, float maxRadius, float percentage)
    {
        // For example, radius 8 at 0.5 gives scale 4 on X and Z, while Y stays 1.
        float spriteSize = maxRadius * percentage;
        sprite.Scale = new Vector3(spriteSize, 1, spriteSize);
    }

    private void OnStateChanged(EnemyState state)
    {
        // Fill shows in the states that _PhysicsProcess sizes it for, hidden while idling or patrolling.
        _fillSprite.Visible = state != EnemyState.Idling && state != EnemyState.Patrolling;
        (_sprite.Modulate, _fillSprite.Modulate) = GetColors(state);

        if (state == EnemyState.Chasing)
        {
            SetSpriteSize(_fillSprite, _chaseDetectionRadius, (float)_parent.CatchPercentage);
        }
        else if (state == EnemyState.Alarmed)
        {
            SetSpriteSize(_fillSprite, _chaseDetectionRadius, 1f);
        }
        else
        {
            // Other states start at zero size until the next tick resizes the fill.
            SetSpriteSize(_fillSprite, 1f, 0f);
        }
    }

    private (Color, Color) GetColors(EnemyState state)
    {
        Color color;

        switch (state)
        {
            case EnemyState.Chasing:
                color = _chasingColor;
                break;
            case EnemyState.Alarmed:
                color = _alarmedColor;
                // When alarmed, the outer sprite takes the faded chasing color and the fill takes
                // the full alarmed color.
                var baseC = _chasingColor;
                baseC.A = _rangeSpriteAlpha;
                return (baseC, color);
            default:
                color = _searchingColor;
                break;
        }

        // The range sprite gets the same hue at `_rangeSpriteAlpha`, and the fill keeps full
        // opacity.
        var baseColor = color;
        baseColor.A = _rangeSpriteAlpha;

        return (baseColor, color);
    }
}
