/*
 * Builds a planet surface in three seeded passes: per-vertex heights and biome values, then
 * vegetation, then ore veins. GenerateTerrain fills heightData and biomoData from two simplex FBM
 * fields. GenerateVegetables reads both arrays, so it must run after terrain. GenerateVeins
 * queries heights and erases vegetation where veins land, so it runs last. Each pass builds its
 * own System.Random from planet.seed and skips a different number of leading draws (none, three or
 * five), so the passes use separate streams. The vein scratch fields are instance state reused
 * across calls and reset at the start of each GenerateVeins.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class PlanetAlgorithm7 : PlanetAlgorithm {
    /// <summary>
    /// Number of filled slots in veinVectors and veinVectorTypes; GenerateVeins resets it to zero
    /// before placing groups.
    /// </summary>
    private int veinVectorCount;
    /// <summary>
    /// Unit direction of each vein group's centre; its length caps how many groups one planet can
    /// get, and placement stops once it is full.
    /// </summary>
    private Vector3[] veinVectors = new Vector3[512];  // Up to 512 points
    /// <summary>
    /// Vein type for the group at the same index in veinVectors.
    /// </summary>
    private EVeinType[] veinVectorTypes = new EVeinType[512];
    /// <summary>
    /// Scratch 2D offsets of one group's nodes in tangent-plane units, later scaled by n; it is
    /// cleared before and after each group.
    /// </summary>
    private List<Vector2> tmp_vecs = new List<Vector2>(100);
    /// <summary>
    /// Absolute difference, used by the slope test in GenerateVegetables.
    /// </summary>
    private static float diff(float a, float b) {
        if(a>b) return a-b;
        return b-a;
    }

    public PlanetAlgorithm7() {
    }

    /// <summary>
    /// For each vertex, scales the unit vertex by planet.radius, mixes two noise fields into a
    /// height offset and a biome value, and stores both as fixed-point numbers.
    /// </summary>
    public override void GenerateTerrain(double modX, double modY) {
        const double frequency = 0.008;     /* Higher - more hills */
        const double frequency2 = 0.01;
        const double frequency3 = 0.01;
        const double amplitude = 3.0;      /* Height (mostly) */
        const double offset = -2.4;         /* Lowers the terrain */
        const double amplitude2 = 0.9;
        const double offset2 = 0.5;
        const double amplitude3 = 2.5;
        const double offset3 = 0.3;

        // The first two draws seed the noise fields, so the same planet.seed always gives the same
        // terrain.
        System.Random random = new System.Random(planet.seed);
        int seed1 = random.Next();
        int seed2 = random.Next();
        SimplexNoise presetNoise1 = new SimplexNoise(seed1);
        SimplexNoise presetNoise2 = new SimplexNoise(seed2);

        PlanetRawData data = planet.data;
        for(int i = 0; i < data.dataLength; i++) {
            double x = (double)(data.vertices[i].x * planet.radius);
            double y = (double)(data.vertices[i].y * planet.radius);
            double z = (double)(data.vertices[i].z * planet.radius);
            double height = 0;
            double biomo = 0;
            
            // Main relief: 6 octaves with a lower frequency on x than on y and z, scaled by 3 and
            // shifted down by 2.4.
            double noiseOut1 = presetNoise1.Noise3DFBM(x * frequency, y * frequency2, z * frequency3, 6, 0.5, 2) * amplitude + offset;
            // Broad, low-frequency field (3 octaves at 0.0025) scaled by 3 * 0.9 = 2.7 and raised
            // by 0.5.
            double noiseOut2 = presetNoise2.Noise3DFBM(x * 0.0025, y * 0.0025, z * 0.0025, 3, 0.5, 2) * amplitude * amplitude2 + offset2;
            // Only positive parts of the broad field are halved, so it lifts terrain less than it
            // can lower it.
            double noiseOut2a = noiseOut2 > 0 ? noiseOut2 * 0.5 : noiseOut2;
            double noiseOut1a = noiseOut1 + noiseOut2a;
            // Positive values are halved and negative ones deepened, e.g. 0.4 becomes 0.2 and -0.5
            // becomes -0.8.
            double noiseOut1b = noiseOut1a > 0 ? noiseOut1a * 0.5 : noiseOut1a * 1.6;
            double noiseOut1c = noiseOut1b > 0 ? Maths.Levelize3(noiseOut1b, 0.7, 0) : Maths.Levelize2(noiseOut1b, 0.5, 0);
            // Reuses the second noise object at other coordinates, with y stretched eight times
            // against 2.5 on x and z, giving a small ±0.3 variation for the biome value.
            double presetNoise3 = presetNoise2.Noise3DFBM(x * frequency * 2.5, y * frequency2 * 8, z * frequency3 * 2.5, 2, 0.5, 2) * 0.6 - 0.3;
            // The biome value is built from noiseOut1b before levelling, so it follows the raw
            // relief rather than the flattened height.
            double qqq = noiseOut1b * amplitude3 + presetNoise3 + offset3;
            // Above 1 the slope is reduced to 0.8, e.g. qqq = 2.0 gives 1.8.
            double noiseOut2b = qqq < 1.0 ? qqq : (qqq - 1.0) * 0.8 + 1.0;
            height = noiseOut1c;
            biomo = noiseOut2b;

            // Heights are stored in hundredths; radius 200 with height -1.5 gives 19850. The cast
            // truncates, and the value fits a ushort only while radius + height stays below
            // 655.35.
            data.heightData[i] = (ushort)((planet.radius + height) * 100.0);
            // Clamped to 0–200, so GenerateVegetables reads biome values between 0 and 2 after its
            // 0.01 scale.
            data.biomoData[i] = (byte)Mathf.Clamp((float)(biomo * 100.0), 0f, 200f);
        }
    }

    /// <summary>
    /// Without a theme nothing is placed. Otherwise it visits one grid vertex in four. Each visit
    /// may place one slope-gated plant from a biome-chosen list and up to four extra plants from a
    /// second list. Positions are jittered in the tangent plane and dropped onto the surface.
    /// </summary>
    public override void GenerateVegetables() {
        ThemeProto themeProto = LDB.themes.Select(planet.theme);
        if(themeProto == null) {
            return;
        }
        int[] vegetables0 = themeProto.Vegetables0;
        int[] vegetables1 = themeProto.Vegetables1;
        int[] vegetables2 = themeProto.Vegetables2;
        int[] vegetables3 = themeProto.Vegetables3;
        int[] vegetables4 = themeProto.Vegetables4;
        int[] vegetables5 = themeProto.Vegetables5;

        // The noise1 set tunes the primary chance for biome below 0.8, the noise0 set for the
        // rest; noise2 drives the second list's density.
        float noise1Scale = 1.3f;
        float noise1Offset = -0.5f;
        float noise1Scale2 = 2.5f;
        float noise0Scale = 4f;
        float noise0Offset = 0.5f;
        float noise0Scale2 = 1.0f;
        float noise2Scale = 2.0f;
        float noise2Offset = -0.2f;
        float gndClampScale = 1.4f;
        
        // Skipping three draws makes this stream differ from the terrain pass's.
        System.Random rand = new System.Random(planet.seed);
        rand.Next();
        rand.Next();
        rand.Next();
        int mainSeed = rand.Next();
        System.Random randLocal = new System.Random(mainSeed);
        SimplexNoise noise1 = new SimplexNoise(randLocal.Next());
        SimplexNoise noise2 = new SimplexNoise(randLocal.Next());
        PlanetRawData data = planet.data;
        int stride = data.stride;
        // Middle column and row index of the grid.
        int mecha = stride / 2;
        // Approximate spacing between grid points: circumference over precision * 4, e.g. radius
        // 200 and precision 200 give about 1.57.
        float gfsc = planet.radius * 3.14159f * 2f / (data.precision * 4f);
        // One VegeData is reused; every field read by AddVegeData is set again before each call.
        VegeData sampleVeg; sampleVeg = new VegeData();
        VegeProto[] vege_protos = PlanetModelingManager.vegeProtos;
        Vector4[] vege_scl_ranges = PlanetModelingManager.vegeScaleRanges;
        short[] vege_hps = PlanetModelingManager.vegeHps;
        for(int i = 0; i < data.dataLength; i++) {
            int ii = i % stride;
            int jj = i / stride;
            // Indices past the middle shift down by one, changing which columns count as odd. With
            // stride 9 and mecha 4, raw columns 1, 3, 6 and 8 are used.
            if(ii > mecha) ii--;
            if(jj > mecha) jj--;
            if(ii %2 == 1 && jj % 2 == 1) {
                Vector3 vertex = data.vertices[i];
                double dx = (double)(data.vertices[i].x * planet.radius);
                double dy = (double)(data.vertices[i].y * planet.radius);
                double dz = (double)(data.vertices[i].z * planet.radius);
                float gndHeight = (float)data.heightData[i] * 0.01f;
                // Heights of the four diagonal neighbours, in the same hundredths scale as
                // heightData.
                float gndHeight2 = (float)data.heightData[i+1+stride] * 0.01f;
                float gndHeight3 = (float)data.heightData[i-1+stride] * 0.01f;
                float gndHeight4 = (float)data.heightData[i+1-stride] * 0.01f;
                float gndHeight5 = (float)data.heightData[i-1-stride] * 0.01f;
                float biomo = (float)data.biomoData[i] * 0.01f;
                // Stays true only if every diagonal neighbour is within 0.2 of this vertex; only
                // the primary placement checks it.
                bool flag2 = true;

                if(diff(gndHeight, gndHeight2) > 0.2f) flag2 = false;
                if(diff(gndHeight, gndHeight3) > 0.2f) flag2 = false;
                if(diff(gndHeight, gndHeight4) > 0.2f) flag2 = false;
                if(diff(gndHeight, gndHeight5) > 0.2f) flag2 = false;

                // These seven draws happen for every candidate vertex, placed or not. Squaring bb
                // favours the start of a list, e.g. length 4 and a draw of 0.6 give 0.36 and index
                // 1.
                double bb = randLocal.NextDouble();
                bb *= bb;
                double rand1 = randLocal.NextDouble();
                float xmodf1 = (float)randLocal.NextDouble()-0.5f;  // -0.5 ~ 0.5
                float zmodf1 = (float)randLocal.NextDouble()-0.5f;  // -0.5 ~ 0.5
                // Square root pushes offset lengths toward 1.
                float modf1 = (float)Math.Sqrt(randLocal.NextDouble());
                float rand2 = (float)randLocal.NextDouble() * 360f; // 0 ~ 360 degree (Y-axis rotation)
                float r3 = (float)randLocal.NextDouble();
                float r4 = (float)randLocal.NextDouble();
                float add_scale = 1f;
                float clamb_scale = 0.5f;
                float modf2 = 1.0f;

                int[] target_vegetables;
                // Primary list by biome value: below 0.8 list 0, below 2 list 1, otherwise list 5.
                if(biomo < 0.8f) {
                    target_vegetables = vegetables0;
                    add_scale = noise1Scale;
                    clamb_scale = noise1Offset;
                    modf2 = noise1Scale2;
                } else if(biomo < 2f) {
                    target_vegetables = vegetables1;
                    add_scale = noise0Scale;
                    clamb_scale = noise0Offset;
                    modf2 = noise0Scale2;
                } else {
                    target_vegetables = vegetables5;
                    add_scale = noise0Scale;
                    clamb_scale = noise0Offset;
                    modf2 = noise0Scale2;
                }

                int[] target_vegetablesf;
                double plantsdensity;
                int minminerKindCount;

                // Chance threshold for the primary plant compared with rand1; for biome below 0.8
                // it works out to noise * 1.3, otherwise noise * 4 + 1.
                double num5 = noise1.Noise(dx * 0.07, dy * 0.07, dz * 0.07) * (double)add_scale + (double)clamb_scale + 0.5;
                double num6 = noise2.Noise(dx * 0.4, dy * 0.4, dz * 0.4) * (double)noise2Scale + (double)noise2Offset + 0.5;
                // Lowered density used by the two middle biome bands.
                double num7 = num6 - 0.55;
                // Second list by biome value: above 1 list 2 with four placements; above 0.5 list
                // 3; above 0 list 4; at 0 there is no second list.
                if(biomo > 1f) {
                    target_vegetablesf = vegetables2;
                    plantsdensity = num6;
                    minminerKindCount = 4;
                } else if(biomo > 0.5f) {
                    target_vegetablesf = vegetables3;
                    plantsdensity = num7;
                    minminerKindCount = 1;
                } else if(biomo >  0f) {
                    target_vegetablesf = vegetables4;
                    plantsdensity = num7;
                    minminerKindCount = 1;
                } else {
                    target_vegetablesf = null;
                    plantsdensity = num6;
                    minminerKindCount = 1;
                }

                if (flag2 && rand1 < num5 && target_vegetables != null && target_vegetables.Length > 0) {
                    // bb is below 1, so the index stays inside the list.
                    sampleVeg.protoId = (short)target_vegetables[(int)(bb * (double)target_vegetables.Length)];
                    // Tangent frame at the vertex; right and forward span the local ground plane.
                    Quaternion to = Quaternion.FromToRotation(Vector3.up, vertex);
                    Vector3 vector = to * Vector3.forward;
                    Vector3 a = to * Vector3.right;
                    // x and y widen the height scale range, z and w the width range.
                    Vector4 vegescalevector = vege_scl_ranges[(int)sampleVeg.protoId];
                    Vector3 b = vertex * gndHeight;
                    Vector3 normalized = (a * (float)xmodf1 + vector * (float)zmodf1).normalized;
                    float vscl_scl = modf1 * modf2;
                    // Offset length is modf1 * modf2 grid spacings.
                    Vector3 a2 = normalized * (vscl_scl * (float)gfsc);
                    // Height scale runs from 1 - x to 1 + y; with x = 0.2 and y = 0.3 it lies
                    // between 0.8 and 1.3. Width is drawn the same way from z and w, then
                    // multiplied by the height scale.
                    float num8 = (float)r4 * (vegescalevector.x + vegescalevector.y) + (1f - vegescalevector.x);
                    float num9 = ((float)r3 * (vegescalevector.z + vegescalevector.w) + (1f - vegescalevector.z)) * num8;
                    // The offset point is normalised to a direction, then scaled by the queried
                    // height so the plant sits on the actual surface.
                    sampleVeg.pos = (b + a2).normalized;
                    gndHeight = data.QueryHeight(sampleVeg.pos);
                    sampleVeg.pos *= gndHeight;
                    sampleVeg.rot = Quaternion.FromToRotation(Vector3.up, sampleVeg.pos.normalized) * Quaternion.AngleAxis((float)rand2, Vector3.up);
                    sampleVeg.scl = new Vector3(num9, num8, num9);
                    sampleVeg.modelIndex = (short)vege_protos[(int)sampleVeg.protoId].ModelIndex;
                    sampleVeg.hp = vege_hps[(int)sampleVeg.protoId];
                    int vegeid = data.AddVegeData(sampleVeg);
                    // vegeIds keeps the last id added for this vertex; later placements in the
                    // second block overwrite it.
                    data.vegeIds[i] = (ushort)vegeid;
                }

                // The second group reuses rand1 and bb from the primary roll and ignores the slope
                // test.
                if (rand1 < plantsdensity && target_vegetablesf != null && target_vegetablesf.Length > 0) {
                    sampleVeg.protoId = (short)target_vegetablesf[(int)(bb * (double)target_vegetablesf.Length)];
                    Quaternion to = Quaternion.FromToRotation(Vector3.up, vertex);
                    Vector3 vector = to * Vector3.forward;
                    Vector3 a = to * Vector3.right;
                    Vector4 vegescalevector = vege_scl_ranges[(int)sampleVeg.protoId];
                    // Each extra placement draws six fresh values, so the stream length depends on
                    // how many plants are placed.
                    for(int jj2 = 0; jj2 < minminerKindCount; jj2++) {
                        float _xmodf1 = (float)randLocal.NextDouble() - 0.5f; // -0.5 ~ 0.5
                        float _zmodf1 = (float)randLocal.NextDouble() - 0.5f; // -0.5 ~ 0.5
                        float _modf1 = (float)Math.Sqrt(randLocal.NextDouble());
                        float _rand2 = (float)randLocal.NextDouble() * 360f;    // 0 ~ 360 degree (Y-axis rotation)
                        float _r3 = (float)randLocal.NextDouble();
                        float _r4 = (float)randLocal.NextDouble();

                        // gndHeight now holds the last queried height, not the vertex's stored
                        // height.
                        Vector3 b = vertex * gndHeight;
                        Vector3 normalized = (a * (float)_xmodf1 + vector * (float)_zmodf1).normalized;
                        // Offsets here reach up to 1.4 grid spacings.
                        float num10 = (float)_modf1 * gndClampScale;
                        Vector3 vector4 = normalized * (num10 * (float)gfsc);
                        float num11 = (float)_r4 * (vegescalevector.x + vegescalevector.y) + (1f - vegescalevector.x);
                        float num12 = ((float)_r3 * (vegescalevector.z + vegescalevector.w) + (1f - vegescalevector.z)) * num11;
                        sampleVeg.pos = (b + vector4).normalized;
                        gndHeight = data.QueryHeight(sampleVeg.pos);
                        sampleVeg.pos *= gndHeight;
                        sampleVeg.rot = Quaternion.FromToRotation(Vector3.up, sampleVeg.pos.normalized) * Quaternion.AngleAxis((float)_rand2, Vector3.up);
                        sampleVeg.scl = new Vector3(num12, num11, num12);
                        sampleVeg.modelIndex = (short)vege_protos[(int)sampleVeg.protoId].ModelIndex;
                        // These plants all get hp 1 instead of the prototype's value.
                        sampleVeg.hp = 1;
                        int vegeid = data.AddVegeData(sampleVeg);
                        data.vegeIds[i] = (ushort)vegeid;
                    }
                }
            }

        }
    }

    /// <summary>
    /// Holds the planet lock for the whole run. It fills per-type spot counts from the theme, star
    /// type and rare-vein rolls, and stores them as the sketch. Unless sketchOnly is set, it then
    /// spreads group centres over the sphere, grows each group into nodes and adds a VeinData per
    /// node.
    /// </summary>
    public override void GenerateVeins(bool sketchOnly) {
        lock(planet) {
            ThemeProto themeProto = LDB.themes.Select(planet.theme);
            if(themeProto == null) {
                return;
            }

            // Skipping five draws separates this stream from the other passes; huaJuanQvAnimen
            // drives spot counts and random drives geometry.
            System.Random huaJuanQvAnimen = new System.Random(planet.seed);
            huaJuanQvAnimen.Next();
            huaJuanQvAnimen.Next();
            huaJuanQvAnimen.Next();
            huaJuanQvAnimen.Next();
            huaJuanQvAnimen.Next();
            int seed = huaJuanQvAnimen.Next();
            System.Random random = new System.Random(seed);
            PlanetRawData data = planet.data;
            // Angular unit for vein spacing; radius 200 gives 0.0105.
            float n = 2.1f / planet.radius;
            VeinProto[] veinProtos = PlanetModelingManager.veinProtos;
            int[] vieinModelIndexs = PlanetModelingManager.veinModelIndexs;
            int[] vieinModelCounts = PlanetModelingManager.veinModelCounts;
            int[] veinVeinProducts = PlanetModelingManager.veinProducts;
            // Local arrays are indexed by vein type. Theme entries are copied in from index 1, so
            // theme entry 0 goes to type 1, and the copy is limited to Length - 1.
            int[] spotsDataLocal = new int[veinProtos.Length];  // veinSpotsDataTemp
            float[] countsDataLocal = new float[veinProtos.Length];
            float[] amountsDataLocal = new float[veinProtos.Length];
            if(themeProto.VeinSpot != null) {
                Array.Copy(themeProto.VeinSpot, 0, spotsDataLocal, 1, Math.Min(themeProto.VeinSpot.Length, spotsDataLocal.Length - 1));
            }
            if(themeProto.VeinCount != null) {
                Array.Copy(themeProto.VeinCount, 0, countsDataLocal, 1, Math.Min(themeProto.VeinCount.Length, countsDataLocal.Length - 1));
            }
            if(themeProto.VeinOpacity != null) {
                Array.Copy(themeProto.VeinOpacity, 0, amountsDataLocal, 1, Math.Min(themeProto.VeinOpacity.Length, amountsDataLocal.Length - 1));
            }
            // Exponent used on rare-vein chances as 1 - (1 - p)^ratio; p = 0.3 with ratio 2.5
            // gives about 0.59.
            float starLifeRatio = 1f;
            ESpectrType spectr = planet.star.spectr;
            EStarType type = planet.star.type;
            if(type == EStarType.MainSeqStar) {
                if(spectr == ESpectrType.M) {
                    starLifeRatio = 2.5f;
                } else if(spectr == ESpectrType.K) {
                    starLifeRatio = 1f;
                } else if(spectr == ESpectrType.G) {
                    starLifeRatio = 0.7f;
                } else if(spectr == ESpectrType.F) {
                    starLifeRatio = 0.6f;
                } else if(spectr == ESpectrType.A) {
                    starLifeRatio = 1f;
                } else if(spectr == ESpectrType.B) {
                    starLifeRatio = 0.4f;
                } else if(spectr == ESpectrType.O) {
                    starLifeRatio = 1.6f;
                }
            } else if(type == EStarType.GiantStar) {
                starLifeRatio = 2.5f;
            } else if(type == EStarType.WhiteDwarf) {
                // Indices 9 and 10 get two spots each, plus one more per draw below about 0.45 (at
                // most 11); index 12 starts at one with a 0.5 chance per extra.
                starLifeRatio = 3.5f;
                spotsDataLocal[9]++;
                spotsDataLocal[9]++;
                for(int i = 1; i < 12; i++) {
                    if(huaJuanQvAnimen.NextDouble() >= 0.44999998807907104)
                        break;
                    spotsDataLocal[9]++;
                }
                countsDataLocal[9] = 0.7f;
                amountsDataLocal[9] = 1f;

                spotsDataLocal[10]++;
                spotsDataLocal[10]++;
                for(int i = 1; i < 12; i++) {
                    if(huaJuanQvAnimen.NextDouble() >= 0.44999998807907104)
                        break;
                    spotsDataLocal[10]++;
                }
                countsDataLocal[10] = 0.7f;
                amountsDataLocal[10] = 1f;

                spotsDataLocal[12]++;
                for(int i = 1; i < 12; i++) {
                    if(huaJuanQvAnimen.NextDouble() >= 0.5)
                        break;
                    spotsDataLocal[12]++;
                }
                countsDataLocal[12] = 0.7f;
                amountsDataLocal[12] = 0.3f;
            } else if(type == EStarType.NeutronStar) {
                // Same growth rule for index 14 with a chance of about 0.65 per extra spot.
                starLifeRatio = 4.5f;
                spotsDataLocal[14]++;
                for(int i = 1; i < 12; i++) {
                    if(huaJuanQvAnimen.NextDouble() >= 0.6499999761581421)
                        break;
                    spotsDataLocal[14] += 1;
                }
                countsDataLocal[14] = 0.7f;
                amountsDataLocal[14] = 0.3f;
            } else if(type == EStarType.BlackHole) {
                starLifeRatio = 5f;
                spotsDataLocal[14]++;
                for(int i = 1; i < 12; i++) {
                    if(huaJuanQvAnimen.NextDouble() >= 0.6499999761581421)
                        break;
                    spotsDataLocal[14] += 1;
                }
                countsDataLocal[14] = 0.7f;
                amountsDataLocal[14] = 0.3f;
            }
            // RareSettings holds four floats per rare vein: the chance for star index 0, the
            // chance for other stars, the chance of each extra spot, and a count/opacity value.
            // The first and last are raised by starLifeRatio.
            for(int i = 0; i < themeProto.RareVeins.Length; i++) {
                int index = themeProto.RareVeins[i];
                float num2 = (planet.star.index == 0) ? themeProto.RareSettings[i * 4] : themeProto.RareSettings[i * 4 + 1];
                float num3 = themeProto.RareSettings[i * 4 + 2];
                float num4 = themeProto.RareSettings[i * 4 + 3];
                float num5 = num4;
                num2 = 1f - Mathf.Pow(1f - num2, starLifeRatio);
                num4 = 1f - Mathf.Pow(1f - num4, starLifeRatio);
                num5 = 1f - Mathf.Pow(1f - num5, starLifeRatio);
                if(huaJuanQvAnimen.NextDouble() < num2) {
                    spotsDataLocal[index]++;
                    countsDataLocal[index] = num4;
                    amountsDataLocal[index] = num4;
                    for(int j = 1; j < 12; j++) {
                        if(huaJuanQvAnimen.NextDouble() >= num3) {
                            break;
                        }
                        spotsDataLocal[index]++;
                    }
                }
            }
            // Scales vein amounts; the birth planet gets two thirds.
            float veinRarity = planet.star.resourceCoef;

            // When resourceMultiplier is at least 99.5, every non-oil node gets the fixed amount
            // set further down.
            bool ger = true;
            if(GameMain.data.gameDesc.resourceMultiplier < 99.5f) {
                ger = false;
            }
            if (planet.galaxy.birthPlanetId == planet.id) {
                veinRarity *= 0.6666667f;
            }
            float amountModifier = 1f;
            amountModifier *= 1.1f; // difficulty factor (density)
            // The arrays are instance fields, so entries from a previous planet must be cleared.
            System.Array.Clear(veinVectors, 0, veinVectors.Length);
            System.Array.Clear(veinVectorTypes, 0, veinVectorTypes.Length);
            veinVectorCount = 0;
            Vector3 vector2;
            // Bias added to candidate directions for every type except oil, so veins gather on one
            // side. For the birth planet it points toward the star at the predicted pose with
            // length 0.75. Other planets get a random direction with a flattened y and length
            // 0.2–0.6.
            if (planet.galaxy.birthPlanetId == planet.id) {
                Pose pose = planet.PredictPose(120.0);
                vector2 = (Vector3)Maths.QInvRotateLF(pose.rotation,planet.star.uPosition - (VectorLF3)pose.position * 40000.0);
                vector2.Normalize();
                vector2 *= 0.75f;
            } else {
                vector2.x = (float)random.NextDouble() * 2f - 1f;
                vector2.y = (float)random.NextDouble() - 0.5f;
                vector2.z = (float)random.NextDouble() * 2f - 1f;
                vector2.Normalize();
                vector2 *= (float)(random.NextDouble() * 0.4 + 0.2);
            }
            // Stored before the sketchOnly return, so the sketch never includes the ±1 count
            // jitter applied below.
            planet.veinSpotsSketch = spotsDataLocal;
            if(sketchOnly) {
                return;
            }
            // Types 1 to 14 in order; later types lose out if the array fills.
            for (int o = 1; o < 15 && this.veinVectorCount < this.veinVectors.Length; o++) {
                EVeinType regularity = (EVeinType)(byte)o;
                int num7 = spotsDataLocal[o];
                // Counts above 1 change by -1, 0 or +1, because Next's upper bound is exclusive.
                if (num7 > 1) {
                    num7 += random.Next(-1, 2);
                }
                for (int l = 0; l < num7; l++) {
                    int num8 = 0;
                    Vector3 vector3 = Vector3.zero;
                    bool flag = false;
                    // Up to 200 tries to find a direction; if all fail, the spot is dropped
                    // without notice.
                    while (num8++ < 200) {
                        vector3.x = (float)random.NextDouble() * 2f - 1f;
                        vector3.y = (float)random.NextDouble() * 2f - 1f;
                        vector3.z = (float)random.NextDouble() * 2f - 1f;
                        if (regularity != EVeinType.Oil) {
                            vector3 += vector2;
                        }
                        vector3.Normalize();
                        // Bamboo is only accepted where the surface is more than 4 below
                        // realRadius.
                        if(regularity == EVeinType.Bamboo) {
                            float queried = data.QueryHeight(vector3);
                            if(queried > planet.realRadius - 4.0f) {
                                continue;
                            }
                        }

                        bool flag2 = false;
                        // Minimum spacing between centres is 14n, or 10n for oil; with n = 0.0105
                        // that is a chord of about 0.147.
                        float num9 = (regularity == EVeinType.Oil) ? 100f : 196f;
                        for (int m = 0; m < this.veinVectorCount; m++) {
                            if ((this.veinVectors[m] - vector3).sqrMagnitude < n * n * num9) {
                                flag2 = true;
                                break;
                            }
                        }
                        if (flag2) {
                            continue;
                        }
                        flag = true;
                        break;
                    }
                    if (flag) {
                        this.veinVectors[this.veinVectorCount] = vector3;
                        this.veinVectorTypes[this.veinVectorCount] = regularity;
                        this.veinVectorCount++;
                        if (this.veinVectorCount == this.veinVectors.Length) {
                            break;
                        }
                    }
                }
            }
            Array.Clear(planet.veinAmounts, 0, planet.veinAmounts.Length);
            data.veinCursor = 1;
            planet.veinGroups = new PlanetData.VeinGroup[veinVectorCount];
            this.tmp_vecs.Clear();
            VeinData veinData2;
            veinData2 = new VeinData();
            for (int j = 0; j < veinVectorCount; j++) {
                this.tmp_vecs.Clear();
                Vector3 normalized2 = this.veinVectors[j].normalized;
                EVeinType eveinType = this.veinVectorTypes[j];
                int num10 = (int)eveinType;
                Quaternion q2 = Quaternion.FromToRotation(Vector3.up, normalized2);
                Vector3 v = q2 * Vector3.right;
                Vector3 v2 = q2 * Vector3.forward;
                planet.veinGroups[j].type = eveinType;
                planet.veinGroups[j].pos = normalized2;
                planet.veinGroups[j].count = 0;
                planet.veinGroups[j].amount = 0L;
                this.tmp_vecs.Add(Vector2.zero);
                // Node target is the count value times 20–24, e.g. 0.7 gives 14 to 17; oil always
                // gets one node.
                int num11 = Mathf.RoundToInt(countsDataLocal[num10] * (float)random.Next(20, 25));
                if (eveinType == EVeinType.Oil) {
                    num11 = 1;
                }
                int num12 = 0;
                // At most 20 growth passes. Each pass looks only at nodes that existed when it
                // began. A node within 6 of the centre sprouts one neighbour at unit distance, in
                // a random direction tilted outward by 0.2 of its own offset. The new node is
                // rejected if it lies within about 0.92 of any node, so a group can end below its
                // target.
                while (num12++ < 20) {
                    int count = this.tmp_vecs.Count;
                    for (int k = 0; k < count; k++) {
                        if (tmp_vecs.Count >= num11) break;
                        if (this.tmp_vecs[k].sqrMagnitude <= 36f) {
                            double num14 = random.NextDouble() * 3.1415926535897931 * 2.0;
                            Vector2 b = new Vector2((float)Math.Cos(num14), (float)Math.Sin(num14));
                            b += this.tmp_vecs[k] * 0.2f;
                            b.Normalize();
                            Vector2 vector4 = this.tmp_vecs[k] + b;
                            bool flag2 = false;
                            for (int l = 0; l < this.tmp_vecs.Count; l++) {
                                if ((this.tmp_vecs[l] - vector4).sqrMagnitude < 0.85f) {
                                    flag2 = true;
                                    break;
                                }
                            }
                            if (!flag2) {
                                this.tmp_vecs.Add(vector4);
                            }
                        }
                    }
                    if (this.tmp_vecs.Count >= num11) {
                        break;
                    }
                }
                // Base amount per node is opacity * 100000 * veinRarity, at least 20.
                int num15 = Mathf.RoundToInt(amountsDataLocal[num10] * 100000f * veinRarity);
                if (num15 < 20) {
                    num15 = 20;
                }
                // Spread: e.g. a base of 1000 gives 937 and a range of 63 to 1937; at 16000 or
                // more the spread is fixed at 15000.
                int num16 = (num15 >= 16000) ? 15000 : Mathf.FloorToInt(num15 * 0.9375f);
                int num17 = num15 - num16;
                int num18 = num15 + num16 + 1;
                for (int m = 0; m < this.tmp_vecs.Count; m++) {
                    Vector3 a = (this.tmp_vecs[m].x * v + this.tmp_vecs[m].y * v2) * n;
                    veinData2.type = eveinType;
                    veinData2.groupIndex = (short)j;
                    // Picks a model from the type's contiguous range of model indices.
                    veinData2.modelIndex = (short)random.Next((int)vieinModelIndexs[num10], (int)vieinModelIndexs[num10] + (int)vieinModelCounts[num10]);
                    // The 1.1 density factor applies to all types; only non-oil amounts are also
                    // scaled by resourceMultiplier, then floored at 1.
                    veinData2.amount = Mathf.RoundToInt((float)random.Next(num17, num18) * amountModifier);
                    if (planet.veinGroups[j].type != EVeinType.Oil) {
                        veinData2.amount = Mathf.RoundToInt((float)veinData2.amount * GameMain.data.gameDesc.resourceMultiplier);
                    }
                    if(veinData2.amount < 1) {
                        veinData2.amount = 1;
                    }
                    if(ger && veinData2.type != EVeinType.Oil) {
                        veinData2.amount = 1000000000;
                    }
                    veinData2.productId = (int)veinVeinProducts[num10];
                    veinData2.pos = normalized2 + a;
                    if (veinData2.type == EVeinType.Oil) {
                        // Oil positions are snapped by planet.aux before their height is queried.
                        veinData2.pos = planet.aux.RawSnap(veinData2.pos);
                    }
                    veinData2.minerCount = 0;
                    // Height is read before any vegetation at the point is erased, then the node
                    // is placed on the surface at that height.
                    float q_height = data.QueryHeight(veinData2.pos);
                    data.EraseVegetableAtPoint(veinData2.pos);
                    veinData2.pos = veinData2.pos.normalized * q_height;

                    // Per-type totals are indexed by the type's byte value; the group keeps its
                    // own count and sum.
                    planet.veinAmounts[(int)(byte)eveinType] += (long)veinData2.amount;
                    planet.veinGroups[j].count++;
                    planet.veinGroups[j].amount += (long)veinData2.amount;
                    data.AddVeinData(veinData2);
                }
            }
            this.tmp_vecs.Clear();
        }
    }
}
