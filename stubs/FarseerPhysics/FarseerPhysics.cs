// Stand-in for Farseer Physics 3.x: the World, Body, Fixture, shape, joint, query and settings
// surface the game calls, each a thin wrapper handing the work to Aether.Physics2D (nkast
// namespaces). Aether objects point back to their wrappers through their Tag field.
using System;
using Microsoft.Xna.Framework;
using AAABB = nkast.Aether.Physics2D.Collision.AABB;
using ABody = nkast.Aether.Physics2D.Dynamics.Body;
using ABodyType = nkast.Aether.Physics2D.Dynamics.BodyType;
using ACategory = nkast.Aether.Physics2D.Dynamics.Category;
using AContact = nkast.Aether.Physics2D.Dynamics.Contacts.Contact;
using AFixture = nkast.Aether.Physics2D.Dynamics.Fixture;
using AJoint = nkast.Aether.Physics2D.Dynamics.Joints.Joint;
using APolygonShape = nkast.Aether.Physics2D.Collision.Shapes.PolygonShape;
using APrismaticJoint = nkast.Aether.Physics2D.Dynamics.Joints.PrismaticJoint;
using ARevoluteJoint = nkast.Aether.Physics2D.Dynamics.Joints.RevoluteJoint;
using ASettings = nkast.Aether.Physics2D.Settings;
using ASolverIterations = nkast.Aether.Physics2D.Dynamics.SolverIterations;
using AWorld = nkast.Aether.Physics2D.Dynamics.World;

namespace FarseerPhysics
{
    public static class Settings
    {
        /// <summary>
        /// No code in this stub reads this flag, whereas Farseer's World.Step uses it to record
        /// timing figures such as UpdateTime.
        /// </summary>
        public static bool EnableDiagnostics = true;
        // Read by World.Step and passed to Aether's solver.
        public static int VelocityIterations = 8;
        public static int PositionIterations = 3;
    }
}

namespace FarseerPhysics.Common
{
    public struct Mat22
    {
        public Vector2 Col2;
    }

    public struct Transform
    {
        public Mat22 R;
    }
}

namespace FarseerPhysics.Collision
{
    public struct AABB
    {
        internal AAABB Aether;

        public AABB(ref Vector2 lowerBound, ref Vector2 upperBound)
        {
            Aether = new AAABB(ref lowerBound, ref upperBound);
        }
    }
}

namespace FarseerPhysics.Collision.Shapes
{
    public sealed class PolygonShape
    {
        internal readonly APolygonShape Aether;

        public PolygonShape(float density)
        {
            Aether = new APolygonShape(density);
        }

        public void SetAsBox(float halfWidth, float halfHeight)
        {
            Aether.Vertices = nkast.Aether.Physics2D.Common.PolygonTools.CreateRectangle(halfWidth, halfHeight);
        }
    }
}

namespace FarseerPhysics.Dynamics.Contacts
{
    public sealed class Contact
    {
        internal readonly AContact Aether;

        internal Contact(AContact contact)
        {
            Aether = contact;
        }
    }
}

namespace FarseerPhysics.Dynamics
{
    using FarseerPhysics.Collision;
    using FarseerPhysics.Collision.Shapes;
    using FarseerPhysics.Common;
    using FarseerPhysics.Dynamics.Contacts;
    using FarseerPhysics.Dynamics.Joints;

    [Flags]
    public enum Category
    {
        None = 0,
        Cat2 = 1 << 1,
        Cat6 = 1 << 5,
        Cat30 = 1 << 29,
        All = int.MaxValue,
    }

    public enum BodyType
    {
        Static = ABodyType.Static,
        Dynamic = ABodyType.Dynamic,
    }

    // Returning false cancels the contact.
    public delegate bool OnCollisionEventHandler(Fixture fixtureA, Fixture fixtureB, Contact contact);

    public sealed class World
    {
        internal readonly AWorld Aether;

        public World(Vector2 gravity)
        {
            Aether = new AWorld(gravity);
        }

        public void Step(float dt)
        {
            ASolverIterations iterations = new ASolverIterations();
            iterations.VelocityIterations = FarseerPhysics.Settings.VelocityIterations;
            iterations.PositionIterations = FarseerPhysics.Settings.PositionIterations;
            iterations.TOIVelocityIterations = ASettings.TOIVelocityIterations;
            iterations.TOIPositionIterations = ASettings.TOIPositionIterations;
            iterations.AutoClearForces = ASettings.AutoClearForces;
            Aether.Step(dt, ref iterations);
        }

        public void Clear()
        {
            Aether.Clear();
        }

        public void AddJoint(Joint joint)
        {
            Aether.Add(joint.Aether);
        }

        public void QueryAABB(Func<Fixture, bool> callback, ref AABB aabb)
        {
            Aether.QueryAABB(fixture => callback((Fixture)fixture.Tag), ref aabb.Aether);
        }

        public Fixture TestPoint(Vector2 point)
        {
            AFixture fixture = Aether.TestPoint(point);
            return fixture == null ? null : (Fixture)fixture.Tag;
        }
    }

    public sealed class Body
    {
        internal readonly ABody Aether;

        public object UserData { get; set; }

        public event OnCollisionEventHandler OnCollision;

        public Body(World world)
        {
            Aether = world.Aether.CreateBody();
            Aether.Tag = this;
            Aether.OnCollision += RelayCollision;
        }

        private bool RelayCollision(AFixture fixtureA, AFixture fixtureB, AContact contact)
        {
            OnCollisionEventHandler handler = OnCollision;
            // Every callback gets a fresh Contact wrapper, unlike Farseer, which passes its own
            // Contact object, so the same contact seen in two callbacks is not one reference here.
            return handler == null || handler((Fixture)fixtureA.Tag, (Fixture)fixtureB.Tag, new Contact(contact));
        }

        public Fixture CreateFixture(PolygonShape shape)
        {
            return new Fixture(Aether.CreateFixture(shape.Aether));
        }

        public BodyType BodyType
        {
            get { return (BodyType)Aether.BodyType; }
            set { Aether.BodyType = (ABodyType)value; }
        }

        public Vector2 Position
        {
            get { return Aether.Position; }
            set { Aether.Position = value; }
        }

        public float Rotation
        {
            get { return Aether.Rotation; }
            set { Aether.Rotation = value; }
        }

        public Vector2 LinearVelocity
        {
            get { return Aether.LinearVelocity; }
            set { Aether.LinearVelocity = value; }
        }

        public float LinearDamping
        {
            set { Aether.LinearDamping = value; }
        }

        public float AngularDamping
        {
            set { Aether.AngularDamping = value; }
        }

        public bool FixedRotation
        {
            set { Aether.FixedRotation = value; }
        }

        public bool IgnoreGravity
        {
            set { Aether.IgnoreGravity = value; }
        }

        public bool Enabled
        {
            get { return Aether.Enabled; }
            set { Aether.Enabled = value; }
        }

        // The fixture settings below apply to the fixtures the body has when they are set.
        public float Restitution
        {
            set { foreach (AFixture fixture in Aether.FixtureList) fixture.Restitution = value; }
        }

        public float Friction
        {
            set { foreach (AFixture fixture in Aether.FixtureList) fixture.Friction = value; }
        }

        public Category CollidesWith
        {
            set { foreach (AFixture fixture in Aether.FixtureList) fixture.CollidesWith = (ACategory)value; }
        }

        public Category CollisionCategories
        {
            set { foreach (AFixture fixture in Aether.FixtureList) fixture.CollisionCategories = (ACategory)value; }
        }

        // True when the body has fixtures and all of them are sensors.
        public bool IsSensor
        {
            get
            {
                foreach (AFixture fixture in Aether.FixtureList)
                {
                    if (!fixture.IsSensor) return false;
                }
                return Aether.FixtureList.Count > 0;
            }
            set { foreach (AFixture fixture in Aether.FixtureList) fixture.IsSensor = value; }
        }

        public void ResetDynamics()
        {
            Aether.ResetDynamics();
        }

        public void ApplyForce(Vector2 force)
        {
            Aether.ApplyForce(force);
        }

        // The force is in world coordinates, the point in body coordinates.
        public void ApplyForceAtLocalPoint(Vector2 force, Vector2 point)
        {
            Aether.ApplyForce(force, Aether.GetWorldPoint(point));
        }

        public Vector2 GetWorldVector(Vector2 localVector)
        {
            return Aether.GetWorldVector(localVector);
        }

        public Vector2 GetLocalPoint(Vector2 worldPoint)
        {
            return Aether.GetLocalPoint(worldPoint);
        }

        public Vector2 GetLinearVelocityFromLocalPoint(Vector2 localPoint)
        {
            return Aether.GetLinearVelocityFromLocalPoint(localPoint);
        }

        // R.Col2 is the body's local Y axis in world coordinates.
        public void GetTransform(out Transform transform)
        {
            nkast.Aether.Physics2D.Common.Transform xf = Aether.GetTransform();
            // Only R.Col2 is filled. Farseer's GetTransform also sets the position and R.Col1,
            // which these stub structs do not hold.
            transform.R.Col2 = new Vector2(-xf.q.i, xf.q.R);
        }
    }

    public sealed class Fixture
    {
        internal readonly AFixture Aether;

        public object UserData { get; set; }

        internal Fixture(AFixture fixture)
        {
            Aether = fixture;
            Aether.Tag = this;
        }

        public Body Body
        {
            get { return (Body)Aether.Body.Tag; }
        }
    }
}

namespace FarseerPhysics.Dynamics.Joints
{
    public abstract class Joint
    {
        internal AJoint Aether;
    }

    public sealed class RevoluteJoint : Joint
    {
        private readonly ARevoluteJoint revolute;

        // Anchors are in each body's local coordinates.
        public RevoluteJoint(Body bodyA, Body bodyB, Vector2 localAnchorA, Vector2 localAnchorB)
        {
            revolute = new ARevoluteJoint(bodyA.Aether, bodyB.Aether, localAnchorA, localAnchorB);
            Aether = revolute;
        }

        public bool MotorEnabled
        {
            set { revolute.MotorEnabled = value; }
        }

        public float MaxMotorTorque
        {
            set { revolute.MaxMotorTorque = value; }
        }

        public float MotorSpeed
        {
            set { revolute.MotorSpeed = value; }
        }

        public float JointAngle
        {
            get { return revolute.JointAngle; }
        }
    }

    public sealed class PrismaticJoint : Joint
    {
        private readonly APrismaticJoint prismatic;

        // Anchors are in each body's local coordinates; the axis is in world coordinates.
        public PrismaticJoint(Body bodyA, Body bodyB, Vector2 localAnchorA, Vector2 localAnchorB, Vector2 axis)
        {
            prismatic = new APrismaticJoint(bodyA.Aether, bodyB.Aether, localAnchorA, localAnchorB, axis);
            Aether = prismatic;
        }

        public bool LimitEnabled
        {
            set { prismatic.LimitEnabled = value; }
        }

        public float LowerLimit
        {
            set { prismatic.LowerLimit = value; }
        }

        public float UpperLimit
        {
            set { prismatic.UpperLimit = value; }
        }
    }
}

namespace FarseerPhysics.Factories
{
    using FarseerPhysics.Dynamics;

    public static class BodyFactory
    {
        // A static body at position with one width by height box fixture centred on it.
        public static Body CreateRectangle(World world, float width, float height, float density, Vector2 position = default)
        {
            Body body = new Body(world);
            body.Position = position;
            new Fixture(body.Aether.CreateRectangle(width, height, density, Vector2.Zero));
            return body;
        }
    }
}
