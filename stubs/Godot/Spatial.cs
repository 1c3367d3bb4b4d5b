// Stand-in for the Godot engine (Godot 4 with C# can't be had here): 3D nodes, physics on sphere
// and box shapes, a top-down camera, straight-line navigation and timed animations.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Godot
{
    public class Node3D : Node
    {
        public Vector3 Position { get; set; }
        public Vector3 Rotation { get; set; }
        public Vector3 Scale { get; set; } = new Vector3(1, 1, 1);
        public bool Visible { get; set; } = true;

        // Parents' rotation and scale are ignored.
        public Vector3 GlobalPosition
        {
            get => Position + ParentPosition();
            set => Position = value - ParentPosition();
        }

        // Turns about the vertical axis only.
        public void LookAt(Vector3 target, Vector3? up = null, bool useModelFront = false)
        {
            Vector3 to = target - GlobalPosition;
            Rotation = new Vector3(0, MathF.Atan2(-to.X, -to.Z), 0);
        }

        /// <summary>
        /// Each call returns a new World3D with its own space state, whereas Godot returns the
        /// viewport's shared world.
        /// </summary>
        public World3D GetWorld3D() => new World3D(GetTree());

        private Vector3 ParentPosition() => GetParent() is Node3D parent ? parent.GlobalPosition : Vector3.Zero;
    }

    public class Sprite3D : Node3D
    {
        public Color Modulate { get; set; } = new Color(1, 1, 1);
    }

    // Orthographic, looking straight down on a 1152x648 viewport, Size metres across its height.
    public class Camera3D : Node3D
    {
        public float Size { get; set; } = 1;

        public Vector3 ProjectRayOrigin(Vector2 screenPoint)
        {
            float metres = Size / 648;
            return GlobalPosition + new Vector3((screenPoint.X - 576) * metres, 0, (screenPoint.Y - 324) * metres);
        }

        public Vector3 ProjectRayNormal(Vector2 screenPoint) => Vector3.Down;
    }

    public abstract class Shape3D : Resource
    {
        // Signed distance from the surface to a point given from the centre.
        internal abstract float Distance(Vector3 point);
    }

    public class SphereShape3D : Shape3D
    {
        public float Radius { get; set; } = 0.5f;

        internal override float Distance(Vector3 point) => point.Length() - Radius;
    }

    public class BoxShape3D : Shape3D
    {
        public Vector3 Size { get; set; } = new Vector3(1, 1, 1);

        internal override float Distance(Vector3 point)
        {
            float x = MathF.Abs(point.X) - Size.X / 2;
            float y = MathF.Abs(point.Y) - Size.Y / 2;
            float z = MathF.Abs(point.Z) - Size.Z / 2;
            float outside = new Vector3(MathF.Max(x, 0), MathF.Max(y, 0), MathF.Max(z, 0)).Length();
            return outside + MathF.Min(MathF.Max(x, MathF.Max(y, z)), 0);
        }
    }

    public class CollisionShape3D : Node3D
    {
        public Shape3D Shape { get; set; }

        internal float Distance(Vector3 point) => Shape.Distance(point - GlobalPosition);

        // How far along the ray it first meets the shape, or -1; a shape that holds the start is
        // not met.
        internal float RayEntry(Vector3 from, Vector3 direction, float length)
        {
            float travelled = 0;
            for (int step = 0; step < 100 && travelled <= length && Distance(from) > 0; step++)
            {
                float distance = Distance(from + direction * travelled);
                if (distance < 1e-4f)
                {
                    return travelled;
                }
                travelled += distance;
            }
            return -1;
        }
    }

    public class CollisionObject3D : Node3D
    {
        public uint CollisionLayer { get; set; } = 1;
        public uint CollisionMask { get; set; } = 1;

        internal IEnumerable<CollisionShape3D> Shapes() => Children().OfType<CollisionShape3D>();
    }

    public class PhysicsBody3D : CollisionObject3D
    {
    }

    public class StaticBody3D : PhysicsBody3D
    {
    }

    public class CharacterBody3D : PhysicsBody3D
    {
        public Vector3 Velocity { get; set; }

        // Moves by Velocity for one physics frame, stopping short of entering another body's shape.
        public bool MoveAndSlide()
        {
            // Velocity is left as it was set, and the blocked rest of the motion is dropped rather
            // than slid along the surface as in Godot. The frame is always 1/60 s.
            Vector3 motion = Velocity * (1f / 60);
            float free = 1;
            if (!Fits(motion))
            {
                float blocked = 1;
                free = 0;
                for (int step = 0; step < 12; step++)
                {
                    float middle = (free + blocked) / 2;
                    if (Fits(motion * middle))
                    {
                        free = middle;
                    }
                    else
                    {
                        blocked = middle;
                    }
                }
            }
            Position += motion * free;
            return free < 1;
        }

        // Whether this body's spheres, moved by offset, stay out of other bodies' shapes or get no
        // deeper into them.
        private bool Fits(Vector3 offset)
        {
            IEnumerable<CollisionShape3D> others = GetTree().Bodies()
                .Where(body => body != this && (body.CollisionLayer & CollisionMask) != 0)
                .SelectMany(body => body.Shapes());
            foreach (CollisionShape3D own in Shapes().Where(shape => shape.Shape is SphereShape3D))
            {
                float radius = ((SphereShape3D)own.Shape).Radius;
                Vector3 centre = own.GlobalPosition;
                foreach (CollisionShape3D other in others)
                {
                    float after = other.Distance(centre + offset) - radius;
                    if (after < 0 && after < other.Distance(centre) - radius)
                    {
                        return false;
                    }
                }
            }
            return true;
        }
    }

    // Holds the bodies in its mask whose origins lie inside one of its shapes.
    public class Area3D : CollisionObject3D
    {
        private HashSet<Node3D> _bodies = new();

        public delegate void BodyEnteredEventHandler(Node3D body);
        public delegate void BodyExitedEventHandler(Node3D body);

        public event BodyEnteredEventHandler BodyEntered
        {
            add => AddHandler(SignalName.BodyEntered, value);
            remove => RemoveHandler(SignalName.BodyEntered, value);
        }

        public event BodyExitedEventHandler BodyExited
        {
            add => AddHandler(SignalName.BodyExited, value);
            remove => RemoveHandler(SignalName.BodyExited, value);
        }

        public class SignalName
        {
            public static readonly StringName BodyEntered = "body_entered";
            public static readonly StringName BodyExited = "body_exited";
        }

        internal void Monitor(List<PhysicsBody3D> bodies)
        {
            HashSet<Node3D> inside = bodies
                .Where(body => (body.CollisionLayer & CollisionMask) != 0 && body.Shapes().Any())
                .Where(body => Shapes().Any(shape => shape.Distance(body.GlobalPosition) <= 0))
                .ToHashSet<Node3D>();
            foreach (Node3D body in _bodies.Except(inside))
            {
                EmitSignal(SignalName.BodyExited, body);
            }
            foreach (Node3D body in inside.Except(_bodies))
            {
                EmitSignal(SignalName.BodyEntered, body);
            }
            _bodies = inside;
        }
    }

    public class World3D : Resource
    {
        internal World3D(SceneTree tree)
        {
            DirectSpaceState = new PhysicsDirectSpaceState3D(tree);
        }

        public PhysicsDirectSpaceState3D DirectSpaceState { get; }
    }

    public class PhysicsRayQueryParameters3D : GodotObject
    {
        public Vector3 From { get; set; }
        public Vector3 To { get; set; }
        public uint CollisionMask { get; set; } = uint.MaxValue;

        public static PhysicsRayQueryParameters3D Create(Vector3 from, Vector3 to, uint collisionMask = uint.MaxValue)
        {
            return new PhysicsRayQueryParameters3D { From = from, To = to, CollisionMask = collisionMask };
        }
    }

    public class PhysicsDirectSpaceState3D : GodotObject
    {
        private readonly SceneTree _tree;

        internal PhysicsDirectSpaceState3D(SceneTree tree)
        {
            _tree = tree;
        }

        // The nearest body shape in the mask that the segment enters; empty on no hit.
        public Collections.Dictionary IntersectRay(PhysicsRayQueryParameters3D parameters)
        {
            var result = new Collections.Dictionary();
            Vector3 ray = parameters.To - parameters.From;
            float nearest = float.MaxValue;
            foreach (PhysicsBody3D body in _tree.Bodies().Where(body => (body.CollisionLayer & parameters.CollisionMask) != 0))
            {
                foreach (CollisionShape3D shape in body.Shapes())
                {
                    float entry = shape.RayEntry(parameters.From, ray.Normalized(), ray.Length());
                    if (entry >= 0 && entry < nearest)
                    {
                        nearest = entry;
                        result["position"] = parameters.From + ray.Normalized() * entry;
                        result["collider"] = body;
                    }
                }
            }
            return result;
        }
    }

    // No navmesh: the path is the straight line to TargetPosition.
    public class NavigationAgent3D : Node
    {
        private Vector3 _targetPosition;
        private Vector3 _velocity;
        private bool _finishedRaised;

        public delegate void VelocityComputedEventHandler(Vector3 safeVelocity);

        public event Action NavigationFinished
        {
            add => AddHandler("navigation_finished", value);
            remove => RemoveHandler("navigation_finished", value);
        }

        public event VelocityComputedEventHandler VelocityComputed
        {
            add => AddHandler("velocity_computed", value);
            remove => RemoveHandler("velocity_computed", value);
        }

        public float TargetDesiredDistance { get; set; } = 1;
        public bool AvoidanceEnabled { get; set; }

        // NavigationFinished comes once for each new target reached.
        public Vector3 TargetPosition
        {
            get => _targetPosition;
            set
            {
                _finishedRaised &= value == _targetPosition;
                _targetPosition = value;
            }
        }

        public Vector3 Velocity
        {
            get => _velocity;
            set
            {
                // With avoidance on, velocity_computed is emitted at once inside the setter,
                // carrying the unchanged velocity. Godot computes an avoiding velocity and emits
                // it later, during physics.
                _velocity = value;
                if (AvoidanceEnabled)
                {
                    EmitSignal("velocity_computed", value);
                }
            }
        }

        public Vector3 GetNextPathPosition()
        {
            return new Vector3(_targetPosition.X, ((Node3D)GetParent()).GlobalPosition.Y, _targetPosition.Z);
        }

        public bool IsNavigationFinished()
        {
            return ((Node3D)GetParent()).GlobalPosition.DistanceTo(GetNextPathPosition()) <= TargetDesiredDistance;
        }

        internal void CheckFinished()
        {
            if (!_finishedRaised && IsNavigationFinished())
            {
                _finishedRaised = true;
                EmitSignal("navigation_finished");
            }
        }
    }

    public class Animation : Resource
    {
        public float Length { get; set; } = 1;
    }

    public class AnimationLibrary : Resource
    {
        internal readonly Dictionary<string, Animation> Animations = new();

        public Error AddAnimation(StringName name, Animation animation)
        {
            Animations[name] = animation;
            return Error.Ok;
        }
    }

    public class AnimationMixer : Node
    {
        private readonly Dictionary<string, AnimationLibrary> _libraries = new();

        public delegate void AnimationFinishedEventHandler(StringName animName);

        public event AnimationFinishedEventHandler AnimationFinished
        {
            add => AddHandler("animation_finished", value);
            remove => RemoveHandler("animation_finished", value);
        }

        public Error AddAnimationLibrary(StringName name, AnimationLibrary library)
        {
            _libraries[name] = library;
            return Error.Ok;
        }

        internal Animation GetAnimation(string name)
        {
            return _libraries.Values.Select(library => library.Animations.GetValueOrDefault(name)).First(animation => animation != null);
        }
    }

    public class AnimationPlayer : AnimationMixer
    {
        private StringName _playing;
        private double _position;
        private float _speed;

        // AnimationFinished comes after Length / customSpeed seconds.
        public void Play(StringName name = null, double customBlend = -1, float customSpeed = 1, bool fromEnd = false)
        {
            // customBlend and fromEnd are ignored, nothing blends, and a null name plays nothing.
            // Godot's Play with no name plays the assigned animation.
            _playing = name;
            _position = 0;
            _speed = customSpeed;
        }

        internal void Advance(double delta)
        {
            if (_playing is null)
            {
                return;
            }
            _position += delta * _speed;
            if (_position >= GetAnimation(_playing).Length)
            {
                StringName finished = _playing;
                _playing = null;
                EmitSignal("animation_finished", finished);
            }
        }
    }
}
