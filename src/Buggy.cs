/*
 * Simulates and draws a player-controlled vehicle built from five Farseer bodies. A central box
 * body carries two outer bodies on motor-driven revolute joints and two more on locked prismatic
 * joints. Each Step reads the active player's gamepad and removes sideways velocity from the four
 * outer bodies. It then pushes the two revolute-jointed bodies along their own axis, steers them
 * with the joint motors, and updates engine load, tyre marks, particles and a charge-and-drain
 * boost. Physics works in meters, while drawing, particles and the public position use pixels,
 * with a factor of 16 between them. ApplyImpact lowers Health and flags a crash, which Step turns
 * into Deactivate; ResetToPosition restores the per-stage state and re-enables the bodies.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using FarseerPhysics.Common;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Dynamics.Joints;
using FloodedRenderEngine;
using FloodedRenderEngine.Drawing;
using static FloodedRenderEngine.SceneManager;
using Avoider;

sealed class Buggy
{
    /// <summary>
    /// Cleared by Deactivate. While false, Step returns at once and Draw only draws the tyre marks.
    /// </summary>
    public bool IsActive;
    /// <summary>
    /// Set when Health reaches zero. From then on ApplyImpact ignores hits until ResetToPosition,
    /// and Step deactivates the vehicle when it reaches its end.
    /// </summary>
    bool hasCrashedThisStage;
    /// <summary>
    /// Starts at 100 on reset. It also sets the fill width of the health bar in pixels and the
    /// red-to-green colour factor.
    /// </summary>
    public float Health;
    /// <summary>
    /// Recomputed every Step from the triggers: positive from the left trigger, negative from the
    /// right.
    /// </summary>
    float engineForce;
    /// <summary>
    /// Target angle in radians that both joint motors steer toward.
    /// </summary>
    float wheelAngle;
    Vector2 laptopPosition = new Vector2(10, 10);

    Body laptopBase;
    Body rightWheel;
    Body leftWheel;
    Body rightSpring;
    Body leftSpring;
    RevoluteJoint spinningJointL;
    RevoluteJoint spinningJointR;

    /// <summary>
    /// Offsets in meters from the base centre, used to place the outer bodies. The two wheel
    /// offsets are also the prismatic anchors on the base.
    /// </summary>
    Vector2 wheelOffset = new Vector2(-1.3f, 1.6f);
    Vector2 wheel2Offset = new Vector2(1.3f, 1.6f);
    Vector2 thruster0Offset = new Vector2(-1.3f, -1.7f);
    Vector2 thruster1Offset = new Vector2(1.3f, -1.7f);

    DrawRequest drawLaptopBase;
    DrawRequest drawLaptopWheel;
    DrawRequest drawLaptopThruster;
    SharedAssets trailManager;
    PersonalParticleEmittor thrusterContactParticles;
    PersonalParticleEmittor trailParticles;
    PersonalParticleEmittor turboParticles;

    /// <summary>
    /// Counts down from 2 seconds after reset. Thrust, effects and boost logic wait until it
    /// reaches zero.
    /// </summary>
    float startDelayTimer;
    /// <summary>
    /// Seconds left for the exhaust puff that plays once the start delay ends.
    /// </summary>
    float thrusterContactParticlesTimeFading;
    /// <summary>
    /// Boost charge from 0 to 1. A boost can only start when it is exactly 1.
    /// </summary>
    public float boostCharge;
    /// <summary>
    /// Seconds that must pass after a boost ends before the charge starts refilling.
    /// </summary>
    float boostCooldown;
    /// <summary>
    /// While true, engine force is tripled, steering range is halved and the charge drains.
    /// </summary>
    bool hardBoostEffect;
    /// <summary>
    /// Smoothed value from 0 to 1 that follows the trigger and speed (see Step). It sets the boost
    /// drain rate and when turbo particles show.
    /// </summary>
    public float engineLoad;

    /// <summary>
    /// Lets GetSpeedText rebuild its string only when the whole-mph speed changes.
    /// </summary>
    int lastVelocity;
    string velocityCached;

    /// <summary>
    /// Position of each outer body's last tyre mark, in the order rightSpring, leftSpring,
    /// rightWheel, leftWheel.
    /// </summary>
    Vector2[] tyreIndentations = new Vector2[4];

    SparkPool sparkPool;

    /// <summary>
    /// startingPosition is in pixels and is divided by 16 to get meters. sparks is used only when
    /// the vehicle crashes.
    /// </summary>
    public Buggy(SparkPool sparks, Vector2 startingPosition)
    {
        sparkPool = sparks;
        laptopPosition = startingPosition / 16f;

        #region Creating Bodies and Fixtures

        // Damping of 1 makes the base lose speed and spin when no force is applied. UserData lets
        // anything holding the body reach this Buggy.
        laptopBase = new Body(Physics.World);
        laptopBase.BodyType = BodyType.Dynamic;
        laptopBase.LinearDamping = 1f;
        laptopBase.AngularDamping = 1f;
        laptopBase.Position = laptopPosition;
        laptopBase.UserData = this;
        laptopBase.CollisionCategories = Category.Cat6;

        rightSpring = new Body(Physics.World);
        rightSpring.BodyType = BodyType.Dynamic;
        rightSpring.Position = laptopPosition + thruster0Offset;
        rightSpring.CollisionCategories = Category.Cat6;

        leftSpring = new Body(Physics.World);
        leftSpring.BodyType = BodyType.Dynamic;
        leftSpring.Position = laptopPosition + thruster1Offset;
        leftSpring.CollisionCategories = Category.Cat6;

        rightWheel = new Body(Physics.World);
        rightWheel.BodyType = BodyType.Dynamic;
        rightWheel.Position = laptopPosition + wheelOffset;
        rightWheel.CollisionCategories = Category.Cat6;

        leftWheel = new Body(Physics.World);
        leftWheel.BodyType = BodyType.Dynamic;
        leftWheel.Position = laptopPosition + wheel2Offset;
        leftWheel.CollisionCategories = Category.Cat6;

        // Every shape has density 1. SetAsBox takes half-extents, so the base is 3 by 5 meters and
        // each outer body is 0.4 by 1 meter.
        PolygonShape shape = new PolygonShape(1f);
        shape.SetAsBox(1.5f, 2.5f);
        laptopBase.CreateFixture(shape);

        PolygonShape shape2 = new PolygonShape(1f);
        shape2.SetAsBox(0.2f, 0.5f);
        rightSpring.CreateFixture(shape2);

        PolygonShape shape3 = new PolygonShape(1f);
        shape3.SetAsBox(0.2f, 0.5f);
        leftSpring.CreateFixture(shape3);

        PolygonShape shape4 = new PolygonShape(1f);
        shape4.SetAsBox(0.2f, 0.5f);
        rightWheel.CreateFixture(shape4);

        PolygonShape shape5 = new PolygonShape(1f);
        shape5.SetAsBox(0.2f, 0.5f);
        leftWheel.CreateFixture(shape5);

        #endregion

        #region Creating Joints

        // spinningJointL pins rightSpring and spinningJointR pins leftSpring at their current spot
        // relative to the base. Their motors, capped at torque 100, are driven toward wheelAngle
        // in Step.
        spinningJointL = new RevoluteJoint(laptopBase, rightSpring, laptopBase.GetLocalPoint(rightSpring.Position), Vector2.Zero);
        spinningJointL.MotorEnabled = true;
        spinningJointL.MaxMotorTorque = 100f;
        Physics.World.AddJoint(spinningJointL);

        spinningJointR = new RevoluteJoint(laptopBase, leftSpring, laptopBase.GetLocalPoint(leftSpring.Position), Vector2.Zero);
        spinningJointR.MotorEnabled = true;
        spinningJointR.MaxMotorTorque = 100f;
        Physics.World.AddJoint(spinningJointR);

        // A prismatic joint along x with both limits at 0 lets the wheel neither slide nor turn
        // relative to the base, so it moves as part of the base.
        PrismaticJoint prismaticJointR = new PrismaticJoint(laptopBase, rightWheel, wheelOffset, Vector2.Zero, new Vector2(1, 0));
        prismaticJointR.LimitEnabled = true;
        prismaticJointR.LowerLimit = prismaticJointR.UpperLimit = 0f;
        Physics.World.AddJoint(prismaticJointR);

        PrismaticJoint prismaticJointL = new PrismaticJoint(laptopBase, leftWheel, wheel2Offset, Vector2.Zero, new Vector2(1, 0));
        prismaticJointL.LimitEnabled = true;
        prismaticJointL.LowerLimit = prismaticJointL.UpperLimit = 0f;
        Physics.World.AddJoint(prismaticJointL);

        #endregion

        #region Creating Draw Requests

        trailManager = new SharedAssets();

        // The three draw requests are made once and reused every frame. Draw overwrites their
        // position and rotation, and the relative 0.5 pivot centres each sprite.
        drawLaptopBase = new DrawRequest();
        drawLaptopBase.texture = NetworkScoreComponent.DefaultMaterial.Texture;
        drawLaptopBase.pivot = new Vector2(0.5f);
        drawLaptopBase.isPivotRelative = true;
        drawLaptopBase.scaleRatio = new Vector2(1f);
        drawLaptopBase.sourceRectangle = NetworkScoreComponent.DefaultMaterial.GetTileByName("laptop_main").SourceRectangle;
        drawLaptopBase.rotation = 0f;
        drawLaptopBase.tint = Color.White;

        drawLaptopWheel = new DrawRequest();
        drawLaptopWheel.texture = NetworkScoreComponent.DefaultMaterial.Texture;
        drawLaptopWheel.pivot = new Vector2(0.5f);
        drawLaptopWheel.isPivotRelative = true;
        drawLaptopWheel.scaleRatio = new Vector2(1f);
        drawLaptopWheel.sourceRectangle = NetworkScoreComponent.DefaultMaterial.GetTileByName("laptop_wheel").SourceRectangle;
        drawLaptopWheel.rotation = 0f;
        drawLaptopWheel.tint = Color.White;

        drawLaptopThruster = new DrawRequest();
        drawLaptopThruster.texture = NetworkScoreComponent.DefaultMaterial.Texture;
        drawLaptopThruster.pivot = new Vector2(0.5f);
        drawLaptopThruster.isPivotRelative = true;
        drawLaptopThruster.scaleRatio = new Vector2(1f);
        drawLaptopThruster.sourceRectangle = NetworkScoreComponent.DefaultMaterial.GetTileByName("thruster_medium").SourceRectangle;
        drawLaptopThruster.rotation = 0f;
        drawLaptopThruster.tint = Color.White;

        #endregion

        #region Creating particles

        // Emitters start stopped at the base's pixel position; Step moves and starts them.
        thrusterContactParticles = new PersonalParticleEmittor(20f, SceneManager.ParticleEffectManager.GetParticleSystem((int)ParticleEffectNames.CarExhaustSmoke), laptopBase.Position * 16f, Vector2.Zero, false);
        trailParticles = new PersonalParticleEmittor(20f, SceneManager.ParticleEffectManager.GetParticleSystem((int)ParticleEffectNames.CarDustSmoke), laptopBase.Position * 16f, Vector2.Zero, false);
        turboParticles = new PersonalParticleEmittor(60f, SceneManager.ParticleEffectManager.GetParticleSystem((int)ParticleEffectNames.CarBoost), laptopBase.Position * 16f, Vector2.Zero, false);

        #endregion

        // Sets the initial gameplay values and places the bodies again from the same pixel
        // position.
        ResetToPosition(startingPosition);
    }

    /// <summary>
    /// Converts m/s to mph: multiply by 3600 s/h and divide by 1609 m per mile, then truncate. For
    /// example, 20 m/s gives 72000 / 1609 = 44.7, which becomes 44.
    /// </summary>
    public int GetSpeedMph()
    {
        if (laptopBase != null) return (int)(laptopBase.LinearVelocity.Length() * 60f * 60f / 1609f); return 0;
    }

    /// <summary>
    /// Returns the cached string and asks IntStringCache for a new one only when the integer speed
    /// differs from the last one seen.
    /// </summary>
    public string GetSpeedText()
    {
        if (lastVelocity != GetSpeedMph())
        {
            velocityCached = IntStringCache.ToCachedString(GetSpeedMph());
            lastVelocity = GetSpeedMph();
        }
        return velocityCached;
    }

    public Vector2 GetPixelPosition()
    {
        return laptopBase.Position * 16f;
    }

    /// <summary>
    /// startingPosition is in pixels. Every per-stage value is restored here, so a new stage starts
    /// with full health, no boost charge and a fresh start delay.
    /// </summary>
    public void ResetToPosition(Vector2 startingPosition)
    {
        IsActive = true;
        hasCrashedThisStage = false;
        Health = 100f;
        boostCharge = 0f;
        boostCooldown = 3f;
        hardBoostEffect = false;
        engineLoad = 0f;
        lastVelocity = 0;
        velocityCached = "";
        // Step checks for exactly 2 to play the start cue once, on the first Step after this
        // reset.
        startDelayTimer = 2f;
        thrusterContactParticlesTimeFading = 0.8f;

        Vector2 scaledDown = new Vector2(startingPosition.X / 16f, startingPosition.Y / 16f);

        laptopBase.Position = scaledDown;
        rightSpring.Position = scaledDown + thruster0Offset;
        leftSpring.Position = scaledDown + thruster1Offset;
        rightWheel.Position = scaledDown + wheelOffset;
        leftWheel.Position = scaledDown + wheel2Offset;
        // Re-enables the bodies that Deactivate switched off.
        laptopBase.Enabled = rightSpring.Enabled = leftSpring.Enabled = rightWheel.Enabled = leftWheel.Enabled = true;
    }

    /// <summary>
    /// The larger absolute component of the given vector is taken as the damage. For example, (-30,
    /// 12) gives 30, so Health drops from 100 to 70 and vibration becomes Y 0.6 and X 0.3.
    /// </summary>
    public void ApplyImpact(Vector2 location)
    {
        if (!IsActive || hasCrashedThisStage) return;

        float force = Math.Max(Math.Abs(location.X), Math.Abs(location.Y));
        GameplayScreen.vibrationLevels[(int)NetworkScoreComponent.ActivePlayerIndex].Y = force * 0.02f;
        GameplayScreen.vibrationLevels[(int)NetworkScoreComponent.ActivePlayerIndex].X = force * 0.01f;

        Health -= force;
        // On a crash, one spark is spawned at each outer body and ten at the base, whose second
        // argument runs from 2 to 11.
        if (Health <= 0f)
        {
            sparkPool.Spawn(rightSpring.Position * 16f, 1);
            sparkPool.Spawn(leftSpring.Position * 16f, 1);
            sparkPool.Spawn(rightWheel.Position * 16f, 1);
            sparkPool.Spawn(leftWheel.Position * 16f, 1);
            for (int i = 1; i < 11; i++) sparkPool.Spawn(laptopBase.Position * 16f, i + 1);

            // Deactivation is deferred: it happens at the end of the next Step that gets past the
            // start delay.
            hasCrashedThisStage = true;

            #region Sound / Vibration
            GameplayScreen.ScreenShakeTime = 4f;
            GameplayScreen.vibrationLevels[(int)NetworkScoreComponent.ActivePlayerIndex].X = 2f;
            #endregion
        }
    }

    /// <summary>
    /// Takes the velocity at the body's centre and keeps only its part along the body's local Y
    /// axis (rotation column 2). This removes sideways slip like a gripping tyre. For example, with
    /// the axis at (0,1) in world space, a velocity of (3,4) becomes (0,4).
    /// </summary>
    void keepCurrentDirection(Body b)
    {
        // Retrieve the current direction vector and velocity
        Vector2 Direction = new Vector2(0f, 0);
        Vector2 CurrentVelocity = b.GetLinearVelocityFromLocalPoint(Direction);

        // Calculate the directional component of the velocity and set the movement of the Body to that
        Transform t;
        b.GetTransform(out t);
        Vector2 WorldDirection = t.R.Col2;
        WorldDirection = Vector2.Multiply(WorldDirection, Vector2.Dot(CurrentVelocity, WorldDirection));

        b.LinearVelocity = WorldDirection;
    }

    public void Step(float elapsedSeconds)
    {
        if (!IsActive) return;

        // Input is polled directly for the active player on every call.
        GamePadState gamePad = GamePad.GetState(NetworkScoreComponent.ActivePlayerIndex);

        float maxEngineScaling = 1f;
        if (hardBoostEffect) maxEngineScaling = 3f;

        // The left trigger wins if pressed at all. A full left trigger gives 350, or 1050 while
        // boosting; otherwise the right trigger gives down to -350 (-1050).
        if (gamePad.Triggers.Left > 0f) engineForce = 350f * maxEngineScaling * gamePad.Triggers.Left;
        else engineForce = -350f * maxEngineScaling * gamePad.Triggers.Right;

        // The steering limit is 0.349 rad (about 20°) normally and 0.1745 rad (about 10°) while
        // boosting.
        if (hardBoostEffect) wheelAngle = 0.17453294f * gamePad.ThumbSticks.Left.X;
        else wheelAngle = 0.34906587f * gamePad.ThumbSticks.Left.X;

        // Sideways slip is removed before any force is applied this step.
        keepCurrentDirection(rightSpring);
        keepCurrentDirection(leftSpring);
        keepCurrentDirection(rightWheel);
        keepCurrentDirection(leftWheel);

        // Only true before the first decrement, so the cue plays once per reset.
        if(startDelayTimer == 2f) AudioManager.PlayCue(SoundCategory.SFX, "openui");
        if (startDelayTimer > 0f)
        {
            // Clamping at 0 makes the equality check below fire exactly once, on the frame the
            // delay ends.
            startDelayTimer = Math.Max(0f, startDelayTimer - elapsedSeconds);
            if (startDelayTimer == 0f) { GameplayScreen.vibrationLevels[(int)NetworkScoreComponent.ActivePlayerIndex] = new Vector2(0.99f, 0.5f); }
        }
        if (startDelayTimer <= 0f)
        {
            #region LOGIC FOR LEFT AND RIGHT THRUSTER

            Transform rightTransform;
            rightSpring.GetTransform(out rightTransform);
            // Each body is pushed along its own Y axis. Because the motors turn these bodies, the
            // push direction turns with them, and that is what steers the vehicle.
            Vector2 rightSpringDir = rightTransform.R.Col2 * engineForce;

            Transform leftTransform;
            leftSpring.GetTransform(out leftTransform);
            Vector2 leftSpringDir = leftTransform.R.Col2 * engineForce;

            rightSpring.ApplyForce(rightSpringDir);
            leftSpring.ApplyForce(leftSpringDir);
            #endregion
        }

        #region Joint Logic

        // Proportional steering: motor speed is 5.5 times the angle error. For example, a target
        // of 0.349 with the joint at 0.1 gives about 1.37 rad/s. This runs during the start delay
        // too, so the joints settle before thrust begins.
        float velToAng = wheelAngle - spinningJointL.JointAngle;
        spinningJointL.MotorSpeed = velToAng * 5.5f;
        velToAng = wheelAngle - spinningJointR.JointAngle;
        spinningJointR.MotorSpeed = velToAng * 5.5f;

        #endregion

        // Nothing below runs during the start countdown.
        if (startDelayTimer > 0f) return;

        #region Effects
        float speed = laptopBase.LinearVelocity.Length();

        // Target load is half the stronger trigger plus speed × 0.01, capped at 0.5, so it stays
        // between 0 and 1. engineLoad moves toward it by at most 0.55 per second up and 0.75 per
        // second down. For example, a full trigger at 30 m/s targets 0.8, which takes about 1.45 s
        // to reach from 0.
        float turboProgress = Math.Max(gamePad.Triggers.Left, gamePad.Triggers.Right) * 0.5f + Math.Min(0.5f, speed * 0.01f);
        if (turboProgress > engineLoad) engineLoad = Math.Min(turboProgress, engineLoad + elapsedSeconds * 0.55f);
        else if (turboProgress < engineLoad) engineLoad = Math.Max(turboProgress, engineLoad - elapsedSeconds * 0.75f);

        // 5 pixels expressed in meters. A tyre mark is emitted whenever a body has moved farther
        // than this since its last mark.
        float TOLERANCE = 5f / 16f;

        if (Vector2.Distance(tyreIndentations[0], rightSpring.Position) > TOLERANCE)
        {
            trailManager.Emit(rightSpring.Position, rightSpring.Rotation);
            tyreIndentations[0] = rightSpring.Position;
        }

        if (Vector2.Distance(tyreIndentations[1], leftSpring.Position) > TOLERANCE)
        {
            trailManager.Emit(leftSpring.Position, leftSpring.Rotation);
            tyreIndentations[1] = leftSpring.Position;
        }

        if (Vector2.Distance(tyreIndentations[2], rightWheel.Position) > TOLERANCE)
        {
            trailManager.Emit(rightWheel.Position, rightWheel.Rotation);
            tyreIndentations[2] = rightWheel.Position;
        }

        if (Vector2.Distance(tyreIndentations[3], leftWheel.Position) > TOLERANCE)
        {
            trailManager.Emit(leftWheel.Position, leftWheel.Rotation);
            tyreIndentations[3] = leftWheel.Position;
        }
        #endregion

        #region Dust Gen (single trail version)

        // Dust appears above 300 px/s (18.75 m/s) with steering over 0.3 rad. While boosting,
        // steering is capped at 0.1745, so no dust is produced.
        if ((laptopBase.LinearVelocity.Length() * 16f > 300f) && Math.Abs(wheelAngle) > 0.3f)
            trailParticles.Resume();
        else
            trailParticles.Stop();

        trailParticles.Position = laptopBase.Position * 16f;
        trailParticles.Velocity = laptopBase.LinearVelocity * 16f * 0.5f;

        trailParticles.Update(elapsedSeconds);

        #endregion

        #region Particle Update
        // The puff runs for 0.8 s after the start delay ends, with its emitter advanced at five
        // times real time. Position uses the offset (0.4, 1) rotated with the base and scaled by
        // 37 px; velocity uses (0, 1) rotated and scaled by 30.
        if (thrusterContactParticlesTimeFading > 0f)
        {
            thrusterContactParticlesTimeFading -= elapsedSeconds;
            Vector2 particleOffsetContactP = new Vector2(0.4f, 1);
            Matrix particleContactRotP = Matrix.CreateRotationZ(laptopBase.Rotation);
            Vector2 transParticleP = Vector2.Transform(particleOffsetContactP, particleContactRotP);
            Vector2 particleContactPosP = new Vector2(transParticleP.X * 37, transParticleP.Y * 37);

            Vector2 particleContactOffset = new Vector2(0, 1);
            Matrix particleContactRot = Matrix.CreateRotationZ(laptopBase.Rotation);
            Vector2 transParticle = Vector2.Transform(particleContactOffset, particleContactRot);
            Vector2 particleContactPos = new Vector2(transParticle.X * 30, transParticle.Y * 30);

            thrusterContactParticles.Velocity = particleContactPos;
            thrusterContactParticles.Position = laptopBase.Position * 16f + particleContactPosP;
            thrusterContactParticles.Update(elapsedSeconds * 5);
        }

        #endregion

        #region Logic for Turbo and its effects

        if (hardBoostEffect)
        {
            // The charge drains at engineLoad per second, so a load of 0.8 empties a full charge
            // in 1.25 s. Holding the cooldown at 3 means the refill waits 3 s after the boost
            // ends.
            boostCharge = Math.Max(0, boostCharge - 1f * engineLoad * elapsedSeconds);
            boostCooldown = 3f;

            if (boostCharge == 0f)
            {
                hardBoostEffect = false;
            }

            Vector2 particleOffsetContact = new Vector2(0.3f, 1);
            Matrix particleContactRot = Matrix.CreateRotationZ(laptopBase.Rotation);
            Vector2 transParticle = Vector2.Transform(particleOffsetContact, particleContactRot);
            Vector2 positionParticle = new Vector2(transParticle.X * 37, transParticle.Y * 37);
            turboParticles.Position = laptopBase.Position * 16f + positionParticle;
            turboParticles.Update(elapsedSeconds);
            // Turbo particles show only while engine load is above 0.35.
            if (engineLoad > 0.35f) turboParticles.Resume(); else turboParticles.Stop();
        }
        else
        {
            // Exact equality works because the refill below clamps with Math.Min(1f, ...). At 0.04
            // per second, an empty charge takes 25 s to fill once the cooldown has run out.
            if (boostCharge == 1f && gamePad.IsButtonDown(Buttons.X))
            {
                hardBoostEffect = true;
                AudioManager.PlayCue(SoundCategory.SFX, "openui");
            }

            boostCooldown -= elapsedSeconds;
            if (boostCooldown < 0f && boostCharge < 1f) boostCharge = Math.Min(1f, boostCharge + 0.04f * elapsedSeconds);
            turboParticles.Stop();
        }

        #endregion

        // Placed last so the crash frame still runs its effects before the bodies are disabled.
        if (hasCrashedThisStage) Deactivate();
    }

    public void Draw(float elapsedSeconds)
    {
        #region Drawing Trails
        // Tyre marks are drawn even after deactivation, so they stay visible once the vehicle is
        // gone.
        trailManager.Draw(elapsedSeconds);
        #endregion

        if (!IsActive) return;

        #region Drawing Control Laptop
        // The wheel sprite sits at a fixed pixel offset of (-5, 5) from the base centre. Both it
        // and the base sprite are drawn rotated by the body angle plus π.
        drawLaptopWheel.position = laptopBase.Position * 16f + new Vector2(-5f, 5f);
        drawLaptopWheel.rotation = laptopBase.Rotation + MathHelper.Pi;
        DrawingManager.DrawOnLayer(drawLaptopWheel, 5, DrawingBlendingType.AlphaBlend);

        // One thruster request is repositioned and submitted once for each of the four outer
        // bodies.
        drawLaptopThruster.position = rightSpring.Position * 16f;
        drawLaptopThruster.rotation = rightSpring.Rotation;
        DrawingManager.DrawOnLayer(drawLaptopThruster, 5, DrawingBlendingType.AlphaBlend);

        drawLaptopThruster.position = leftSpring.Position * 16f;
        drawLaptopThruster.rotation = leftSpring.Rotation;
        DrawingManager.DrawOnLayer(drawLaptopThruster, 5, DrawingBlendingType.AlphaBlend);

        drawLaptopThruster.position = rightWheel.Position * 16f;
        drawLaptopThruster.rotation = rightWheel.Rotation;
        DrawingManager.DrawOnLayer(drawLaptopThruster, 5, DrawingBlendingType.AlphaBlend);

        drawLaptopThruster.position = leftWheel.Position * 16f;
        drawLaptopThruster.rotation = leftWheel.Rotation;
        DrawingManager.DrawOnLayer(drawLaptopThruster, 5, DrawingBlendingType.AlphaBlend);

        drawLaptopBase.position = laptopBase.Position * 16f;
        drawLaptopBase.rotation = laptopBase.Rotation + MathHelper.Pi;
        DrawingManager.DrawOnLayer(drawLaptopBase, 5, DrawingBlendingType.AlphaBlend);
        #endregion

        #region Health bar
        // The dark backing is 102×7 pixels and the fill is 1 pixel per point of Health, both
        // placed above the base. For example, 60 health draws a 60 px bar lerped 60% from red to
        // green.
        DrawingManager.DrawFilledRectangle(1, laptopBase.Position * 16f - new Vector2(51, 61), new Vector2(102, 7), Color.Black * 0.7f, false, DrawingBlendingType.AlphaBlend);
        DrawingManager.DrawFilledRectangle(1, laptopBase.Position * 16f - new Vector2(50, 60), new Vector2(1f * Health, 5f), Color.Lerp(Color.Red, Color.Green, Health * 0.01f), false, DrawingBlendingType.AlphaBlend);
        #endregion
    }

    /// <summary>
    /// Disabled bodies drop out of the simulation until ResetToPosition enables them again.
    /// </summary>
    public void Deactivate()
    {
        IsActive = false;
        laptopBase.Enabled = rightSpring.Enabled = leftSpring.Enabled = rightWheel.Enabled = leftWheel.Enabled = false;
    }
}
