/*
 * Snapshots a Slimer's tuning, audio, light, material and child settings into a serializable
 * record stamped with the current storage version. Apply writes them back onto a Slimer and then
 * calls its Init. Audio, materials and light are delegated to AudioSourceData, MaterialData and
 * LightData. After deserialization, OnDeserialized upgrades older records, folding the flat light
 * fields of pre-1.6 records into a LightData object.
 */
using UnityEngine;
using System.Runtime.Serialization;

[System.Serializable]
public class SlimeData {
    public byte[] version;
    public SerializableColor ambientLightColor;
    public SpecialEffect specialEffect;
    public bool overrideTextureHue;
    public float textureHue;

    // Physics Parameters
    public bool applyInitialForces;
    public float refractionLevel;

    public float velocityDecay;

    public float stretchFactor;
    public float tightnessFactor;
    public float physicsSpeed;

    public float materialStickiness;
    public float relativeMovementConstraint;
    public bool isFixedDuringSwipe = true;

    public float fingerPressStrength;
    public float fingerRadius = 1;
    public float fingerStrength = 1;
    public FlipProtectionLevel flipProtectionLevel;

    public bool isStickyBubble;
    public float bubbleFrequency;

    // Audio
    public AudioSourceData audioMove;
    public AudioSourceData audioStart;
    public AudioSourceData audioStop;
    public float movementSoundDecayDuration;
    public bool isStartAudioPlaying;

    // Light
    public LightData lightData;
    public bool hasLightData;
    /// <summary>
    /// The constructor never writes these flat light fields; only OnDeserialized reads them, to
    /// build lightData for records older than 1.6.
    /// </summary>
    public LightType lightType;
    public float lightIntensity;
    public SerializableColor lightColor;
    public SerializableVector3 lightLocalPos;
    public SerializableQuaternion lightLocalRotation;

    // Meshes
    public MaterialData slimeMat1;
    public MaterialData slimeMat2;

    // Children
    public string childObject;
    public MaterialData[] childMaterials;
    public int childCount;
    public bool allowChild3dRotation;
    public float childScale;

    /// <summary>
    /// Each field is copied from the slime, and the version stamp tells OnDeserialized which
    /// upgrades to run when the record is read back.
    /// </summary>
    public SlimeData(Slimer slime) {
        version = SlimeStorage.currentVersion;
        ambientLightColor = slime.ambientLightColor;
        specialEffect = slime.specialEffect;
        overrideTextureHue = slime.overrideTextureHue;
        textureHue = slime.textureHue;

        applyInitialForces = slime.applyInitialForces;
        refractionLevel = slime.refractionLevel;
        velocityDecay = slime.velocityDecay;
        stretchFactor = slime.stretchFactor;
        tightnessFactor = slime.tightnessFactor;
        physicsSpeed = slime.physicsSpeed;
        materialStickiness = slime.materialStickiness;
        relativeMovementConstraint = slime.relativeMovementConstraint;
        isFixedDuringSwipe = slime.isFixedDuringSwipe;

        flipProtectionLevel = slime.flipProtectionLevel;
        fingerPressStrength = slime.fingerPressStrength;
        fingerRadius = slime.fingerRadius;
        fingerStrength = slime.fingerStrength;

        isStickyBubble = slime.isStickyBubble;
        bubbleFrequency = slime.bubbleFrequency;

        audioMove = new AudioSourceData(slime.audioSlimeMove);
        audioStart = new AudioSourceData(slime.audioSlimeStart);
        audioStop = new AudioSourceData(slime.audioSlimeStop);

        movementSoundDecayDuration = slime.movementSoundDecayDuration;
        isStartAudioPlaying = slime.isStartAudioPlaying;

        // A slime without a light stores null, and Apply then leaves all its lights untouched.
        Light light = slime.slimelight;
        if (light != null) {
            lightData = new LightData(light);
        } else {
            lightData = null;
        }

        slimeMat1 = new MaterialData(slime.GetComponent<MeshRenderer>().material);
        // A second material is captured only when the renderer has more than one; materials past
        // index 1 are not stored.
        slimeMat2 = slime.GetComponent<MeshRenderer>().materials.Length > 1 ? new MaterialData(slime.GetComponent<MeshRenderer>().materials[1]) : null;

        // The child is stored by cleaned name, with an empty string meaning no child;
        // ApplyChildren reverses this by loading from the mesh folder.
        childObject = slime.childObject == null ? string.Empty : GameUtils.CleanObjName(slime.childObject.name);
        // Both a missing and an empty source array leave this null, so an empty array reads back
        // as null.
        childMaterials = null;
        if (slime.childMaterials != null && slime.childMaterials.Length > 0) {
            childMaterials = new MaterialData[slime.childMaterials.Length];
            for (int i = 0; i < slime.childMaterials.Length; i++) {
                childMaterials[i] = new MaterialData(slime.childMaterials[i]);
            }
        }
        childCount = slime.childCount;
        allowChild3dRotation = slime.allowChild3dRotation;
        childScale = slime.childScale;
    }

    /// <summary>
    /// Stored values are assigned first, then audio, light, materials and children, and Init runs
    /// last so it sees the restored settings.
    /// </summary>
    public void Apply(Slimer slime) {

        slime.ambientLightColor = ambientLightColor;
        slime.specialEffect = specialEffect;
        slime.overrideTextureHue = overrideTextureHue;
        slime.textureHue = textureHue;

        slime.applyInitialForces = applyInitialForces;
        slime.refractionLevel = refractionLevel;
        slime.velocityDecay = velocityDecay;
        slime.stretchFactor = stretchFactor;
        slime.tightnessFactor = tightnessFactor;
        slime.physicsSpeed = physicsSpeed;
        slime.materialStickiness = materialStickiness;
        slime.relativeMovementConstraint = relativeMovementConstraint;
        slime.isFixedDuringSwipe = isFixedDuringSwipe;

        slime.flipProtectionLevel = flipProtectionLevel;
        slime.fingerPressStrength = fingerPressStrength;
        slime.fingerRadius = fingerRadius;
        slime.fingerStrength = fingerStrength;

        slime.isStickyBubble = isStickyBubble;
        slime.bubbleFrequency = bubbleFrequency;

        ApplyAudio(slime);
        // A stored 0 is treated as unset and replaced by 0.8.
        slime.movementSoundDecayDuration = movementSoundDecayDuration == 0 ? 0.8f : movementSoundDecayDuration;
        slime.isStartAudioPlaying = isStartAudioPlaying;

        // The single stored light description is applied to the point, directional and child
        // lights alike.
        if (lightData != null) {
            lightData.Apply(slime.PointLight);
            lightData.Apply(slime.DirectionalLight);
            lightData.Apply(slime.childLight);
        }

        MeshRenderer renderer = slime.GetComponent<MeshRenderer>();
        if (renderer != null) {
            // One slot, or two when a second material was saved; a null slimeMat1 leaves slot 0
            // null.
            Material[] materials = new Material[slimeMat2 == null ? 1 : 2];
            materials[0] = slimeMat1 == null ? null : slimeMat1.GetMaterial();
            if (slimeMat2 != null) {
                materials[1] = slimeMat2.GetMaterial();
            }
            // Assigning the whole array replaces the renderer's material list, so the slime ends
            // with exactly the saved count.
            renderer.materials = materials;
        }

        ApplyChildren(slime);
        slime.Init();
    }

    /// <summary>
    /// Each entry reloads its clip and pitch into the matching source, so none of the three may be
    /// null.
    /// </summary>
    public void ApplyAudio(Slimer slime) {
        audioMove.Apply(slime.audioSlimeMove);
        audioStart.Apply(slime.audioSlimeStart);
        audioStop.Apply(slime.audioSlimeStop);
    }

    public void ApplyChildren(Slimer slime) {
        // An empty name clears the child; otherwise the prefab is loaded by name from the mesh
        // folder.
        slime.childObject = childObject == string.Empty ? null : Resources.Load<GameObject>(SlimeStorage.MESH_PATH + childObject);

        // Previous child materials are discarded first, so a null stored array leaves the slime
        // with none.
        slime.childMaterials = null;
        if (childMaterials != null) {
            slime.childMaterials = new Material[childMaterials.Length];
            for (int i = 0; i < childMaterials.Length; i++) {
                slime.childMaterials[i] = childMaterials[i].GetMaterial();
            }
        }
        slime.childCount = childCount;
        slime.allowChild3dRotation = allowChild3dRotation;
        // A stored scale of 0 is treated as unset and replaced by 1.
        slime.childScale = childScale == 0 ? 1 : childScale;
    }

    /// <summary>
    /// Logs a warning whenever the requested keyword state differs from the current one, then sets
    /// it.
    /// </summary>
    void SetKeyword(Material mat, string keyword, bool isEnabled) {
        if (mat.IsKeywordEnabled(keyword) != isEnabled) {
            Debug.LogWarning("Keyword was not previously enabled. This will probably not work on a mobile device");
        }
        if (isEnabled) {
            mat.EnableKeyword(keyword);
        } else {
            mat.DisableKeyword(keyword);
        }
    }

    [OnDeserialized]
    internal void OnDeserialized(StreamingContext context) {
        Debug.Log("SlimeData version: " + SlimeStorage.VerToStr(version));

        // Records older than 1.4 are logged as errors, but the upgrades below still run on them.
        if (IsBeforeVersion(1, 4)) {
            Debug.LogError("Illegal version: " + SlimeStorage.VerToStr(version));
        }

        // Version 1.5
        if (IsBeforeVersion(1, 5)) {
            // Pre-1.5 records had no light type, so point is assumed before the 1.6 step copies
            // it.
            lightType = LightType.Point;
        }

        // Version 1.6
        if (IsBeforeVersion(1, 6)) {
            // Replaces lightData with an active copy of the flat fields; records at 1.6 or later
            // keep their own.
            lightData = new LightData();
            lightData.isActive = true;
            lightData.lightType = lightType;
            lightData.lightIntensity = lightIntensity;
            lightData.lightColor = lightColor;
            lightData.lightLocalPos = lightLocalPos;
            lightData.lightLocalRotation = lightLocalRotation;
        }
    }

    /// <summary>
    /// Versions are compared as single numbers via VerToNum, with omitted parts 0, so
    /// IsBeforeVersion(1, 5) is true for 1.4.x and false for 1.5.0.
    /// </summary>
    bool IsBeforeVersion(byte v0, byte v1 = 0, byte v2 = 0) {
        return SlimeStorage.VerToNum(version) < SlimeStorage.VerToNum(v0, v1, v2);
    }
}
