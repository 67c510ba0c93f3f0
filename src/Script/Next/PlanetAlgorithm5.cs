/*
 * Builds a planet's surface in two passes over its vertex grid. GenerateTerrain samples seeded
 * simplex noise at every vertex and writes a height into heightData and a biome value into
 * biomoData. GenerateVegetables must run afterwards, because it reads both arrays back to decide
 * which cells get plants, of what kind and how many. Both passes take their noise seeds from
 * planet.seed through System.Random, so a given seed always reproduces the same terrain and
 * vegetation.
 */
using System;
using UnityEngine;

public class PlanetAlgorithm5 : PlanetAlgorithm
{
	public PlanetAlgorithm5()
	{
	}
	public override void GenerateTerrain(double modX, double modY)
	{
		// The first two values in the planet seed's sequence feed the terrain noise.
		// GenerateVegetables skips past these and one more, so the vegetation noise starts from a
		// later position in the same sequence.
		System.Random random = new System.Random(this.planet.seed);
		int seed = random.Next();
		int seed2 = random.Next();
		SimplexNoise simplexNoise = new SimplexNoise(seed);
		SimplexNoise simplexNoise2 = new SimplexNoise(seed2);
		PlanetRawData data = this.planet.data;
		for (int i = 0; i < data.dataLength; i++)
		{
			double posX = (double)data.vertices[i].x * this.planet.radius;
			double posY = (double)data.vertices[i].y * this.planet.radius;
			double posZ = (double)data.vertices[i].z * this.planet.radius;
			double height = 0.0;
			double biome = 0.0;
			// These are levelled coordinates at a low frequency. They are then warped by noise
			// offsets of amplitude 0.04 taken at a higher frequency. Each axis passes its
			// arguments to the noise in a rotated order, so the three offsets differ.
			double levelX = Maths.Levelize(posX * 0.007, 1.0, 0.0);
			double levelY = Maths.Levelize(posY * 0.007, 1.0, 0.0);
			double levelZ = Maths.Levelize(posZ * 0.007, 1.0, 0.0);
			levelX += (double)simplexNoise.Noise(posX * 0.05, posY * 0.05, posZ * 0.05) * 0.04;
			levelY += (double)simplexNoise.Noise(posY * 0.05, posZ * 0.05, posX * 0.05) * 0.04;
			levelZ += (double)simplexNoise.Noise(posZ * 0.05, posX * 0.05, posY * 0.05) * 0.04;
			// ridge is an absolute noise value, so it is near zero along the noise's
			// zero-crossings. ridgeMask rises from 0 at ridge 0.16 to 1 at ridge 0.06 and is then
			// squared. For example, ridge 0.11 gives 0.05*10 = 0.5, which squares to 0.25.
			double ridge = Math.Abs((double)simplexNoise2.Noise(levelX, levelY, levelZ));
			double ridgeMask = (0.16 - ridge) * 10.0;
			ridgeMask = ((ridgeMask > 0.0) ? ((ridgeMask > 1.0) ? 1.0 : ridgeMask) : 0.0);
			ridgeMask *= ridgeMask;
			double continental = (double)simplexNoise.Noise3DFBM(posY * 0.005, posZ * 0.005, posX * 0.005, 4, 0.5, 2.0);
			// Continental noise from -0.22 to -0.02 maps linearly onto 0..1 and is clamped outside
			// that range. For example, -0.12 gives 0.5.
			double continentalMask = (continental + 0.22) * 5.0;
			continentalMask = ((continentalMask > 0.0) ? ((continentalMask > 1.0) ? 1.0 : continentalMask) : 0.0);
			double ridgeDetail = Math.Abs((double)simplexNoise2.Noise3DFBM(levelX * 1.5, levelY * 1.5, levelZ * 1.5, 2, 0.5, 2.0));
			double detail = (double)simplexNoise.Noise3DFBM(posZ * 0.06, posY * 0.06, posX * 0.06, 2, 0.5, 2.0);
			// Both masks lie in [0, 1], so height goes negative wherever a ridge line crosses
			// land. The ridge bump below is added only where that product is zero.
			height -= ridgeMask * 1.2 * continentalMask;
			if (height >= 0.0)
			{
				height += ridge * 0.25 + ridgeDetail * 0.6;
			}
			height -= 0.1;
			// ridge 0.5 gives biome 1.05, and the clamp caps biome at 2.
			biome = ridge * 2.1;
			if (biome < 0.0)
			{
				biome *= 5.0;
			}
			biome = ((biome > -1.0) ? ((biome > 2.0) ? 2.0 : biome) : -1.0);
			// This scales biome by (1 + 0.6*detail), so detail 0.5 turns 1.0 into 1.3.
			biome += detail * 0.6 * biome;
			// Below -0.3 the terrain is pushed down along a smoothstep of the depth, which is
			// clamped at 1. Height -0.8 gives depth 0.5, smoothstep 0.5, and a new height of -0.3
			// - 0.5*3.7 = -2.15. Any height at or below -1.3 bottoms out at -4.0.
			double depth = -0.3 - height;
			if (depth > 0.0)
			{
				depth = ((depth > 1.0) ? 1.0 : depth);
				depth = (3.0 - depth - depth) * depth * depth;
				height = -0.3 - depth * 3.7000000476837158;
			}
			// Heights are stored in hundredths, measured from the centre with a +0.2 offset. For
			// example, radius 200 and height 0 store 20020. GenerateVegetables multiplies by 0.01
			// to read them back. Biome is stored in hundredths clamped to 0..200.
			data.heightData[i] = (ushort)((this.planet.radius + height + 0.2) * 100.0);
			data.biomoData[i] = (byte)Mathf.Clamp((float)(biome * 100.0), 0f, 200f);
		}
	}
	public override void GenerateVegetables()
	{
		// If the theme is not found, no vegetation is placed at all.
		ThemeProto themeProto = LDB.themes.Select(this.planet.theme);
		if (themeProto == null)
		{
			return;
		}
		int[] vegetables = themeProto.Vegetables0;
		int[] vegetables2 = themeProto.Vegetables1;
		int[] vegetables3 = themeProto.Vegetables2;
		int[] vegetables4 = themeProto.Vegetables3;
		// Set 0 (biome below 0.8) uses a low threshold and a wide scatter; set 1 uses the other
		// values. The detail values apply to the second, smaller-plant layer.
		float noiseScale0 = 1.3f;
		float noiseBias0 = -0.2f;
		float spread0 = 2.5f;
		float noiseScale1 = 4f;
		float noiseBias1 = 0.5f;
		float spread1 = 1f;
		float detailNoiseScale = 2f;
		float detailNoiseBias = -0.2f;
		float detailSpread = 1.4f;
		System.Random random = new System.Random(this.planet.seed);
		// Three values are discarded, so the vegetation seed is the fourth in the sequence.
		// vegeRandom then seeds both noise fields and drives every placement, so the order of its
		// draws below fixes the result for a given seed.
		random.Next();
		random.Next();
		random.Next();
		int seed = random.Next();
		System.Random vegeRandom = new System.Random(seed);
		SimplexNoise simplexNoise = new SimplexNoise(vegeRandom.Next());
		SimplexNoise simplexNoise2 = new SimplexNoise(vegeRandom.Next());
		PlanetRawData data = this.planet.data;
		int stride = data.stride;
		int halfStride = stride / 2;
		// cellSize is the planet's circumference divided by precision*4, and it is the unit for
		// how far a plant is offset from its vertex. Radius 200 with precision 200 gives about
		// 1.57.
		float cellSize = this.planet.radius * 3.14159f * 2f / (data.precision * 4f);
		VegeData vegeData = new VegeData();
		VegeProto[] vegeProtos = PlanetModelingManager.vegeProtos;
		Vector4[] vegeScaleRanges = PlanetModelingManager.vegeScaleRanges;
		short[] vegeHps = PlanetModelingManager.vegeHps;
		for (int i = 0; i < data.dataLength; i++)
		{
			// Only every other row and column is visited. Past halfStride the index is shifted
			// down by one, so the parity flips at the midpoint. With stride 10, columns 1, 3, 5, 6
			// and 8 pass.
			int col = i % stride;
			int row = i / stride;
			if (col > halfStride)
			{
				col--;
			}
			if (row > halfStride)
			{
				row--;
			}
			if (col % 2 == 1 && row % 2 == 1)
			{
				Vector3 normal = data.vertices[i];
				double posX = (double)data.vertices[i].x * this.planet.radius;
				double posY = (double)data.vertices[i].y * this.planet.radius;
				double posZ = (double)data.vertices[i].z * this.planet.radius;
				// The cell's height and its eight neighbours' heights are read back from the
				// stored hundredths, so they still include the radius and the +0.2 offset.
				float height = (float)data.heightData[i] * 0.01f;
				float heightPP = (float)data.heightData[i + 1 + stride] * 0.01f;
				float heightMP = (float)data.heightData[i - 1 + stride] * 0.01f;
				float heightPM = (float)data.heightData[i + 1 - stride] * 0.01f;
				float heightMM = (float)data.heightData[i - 1 - stride] * 0.01f;
				float heightP0 = (float)data.heightData[i + 1] * 0.01f;
				float heightM0 = (float)data.heightData[i - 1] * 0.01f;
				float height0P = (float)data.heightData[i + stride] * 0.01f;
				float height0M = (float)data.heightData[i - stride] * 0.01f;
				float biome = (float)data.biomoData[i] * 0.01f;
				// A cell is planted only if it and all eight neighbours are at or above the
				// radius, which means a terrain height of -0.2 or more.
				if (height >= this.planet.radius)
				{
					if (heightPP >= this.planet.radius)
					{
						if (heightMP >= this.planet.radius)
						{
							if (heightPM >= this.planet.radius)
							{
								if (heightMM >= this.planet.radius)
								{
									if (heightP0 >= this.planet.radius)
									{
										if (heightM0 >= this.planet.radius)
										{
											if (height0P >= this.planet.radius)
											{
												if (height0M >= this.planet.radius)
												{
													// Only the four diagonal neighbours are compared. A
													// difference above 0.2 blocks the main plant but not
													// the detail layer.
													bool flat = true;
													if (PlanetAlgorithm5.diff(height, heightPP) > 0.2f)
													{
														flat = false;
													}
													if (PlanetAlgorithm5.diff(height, heightMP) > 0.2f)
													{
														flat = false;
													}
													if (PlanetAlgorithm5.diff(height, heightPM) > 0.2f)
													{
														flat = false;
													}
													if (PlanetAlgorithm5.diff(height, heightMM) > 0.2f)
													{
														flat = false;
													}
													// These draws are taken for every cell that passes
													// the height test, even when nothing is placed. Only
													// the detail loop draws more, and only when it
													// places plants. Squaring pick favours low indices:
													// 0.5 becomes 0.25, which selects index 1 of 4.
													double pick = vegeRandom.NextDouble();
													pick *= pick;
													double chance = vegeRandom.NextDouble();
													float offsetX = (float)vegeRandom.NextDouble() - 0.5f;
													float offsetY = (float)vegeRandom.NextDouble() - 0.5f;
													float distance = (float)Math.Sqrt(vegeRandom.NextDouble());
													float angle = (float)vegeRandom.NextDouble() * 360f;
													float scaleRandXZ = (float)vegeRandom.NextDouble();
													float scaleRandY = (float)vegeRandom.NextDouble();
													float noiseScale = 1f;
													float noiseBias = 0.5f;
													float spread = 1f;
													int[] protos;
													if (biome < 0.8f)
													{
														protos = vegetables;
														noiseScale = noiseScale0;
														noiseBias = noiseBias0;
														spread = spread0;
													}
													else
													{
														protos = vegetables2;
														noiseScale = noiseScale1;
														noiseBias = noiseBias1;
														spread = spread1;
													}
													int[] detailProtos;
													double detailThreshold;
													int detailCount;
													// threshold is the noise scaled and biased per set,
													// plus 0.5. With noise 0, set 0 gives 0.3, so chance
													// passes about 30% of the time. Set 1 gives 1.0,
													// which chance always passes.
													double threshold = (double)simplexNoise.Noise(posX * 0.07, posY * 0.07, posZ * 0.07) * (double)noiseScale + (double)noiseBias + 0.5;
													double detailNoise = (double)simplexNoise2.Noise(posX * 0.4, posY * 0.4, posZ * 0.4) * (double)detailNoiseScale + (double)detailNoiseBias + 0.5;
													// The detail threshold is 2*noise + 0.3. The lower
													// variant subtracts 0.2 and is used at biome 1 or
													// below, where one detail plant is placed instead of
													// four.
													double detailNoiseLow = detailNoise - 0.2;
													if (biome > 1f)
													{
														detailProtos = vegetables3;
														detailThreshold = detailNoise;
														detailCount = 4;
													}
													else
													{
														detailProtos = vegetables4;
														detailThreshold = detailNoiseLow;
														detailCount = 1;
													}
													if (flat && chance < threshold && protos != null && protos.Length > 0)
													{
														// pick lies in [0, 1), so the index always stays
														// below the array length.
														vegeData.protoId = (short)protos[(int)(pick * (double)protos.Length)];
														// The plant is offset in the tangent plane at the
														// cell's vertex. The direction is random and the
														// length is sqrt(rand)*spread cells. The position is
														// then normalised and rescaled to the queried
														// surface height, so the plant sits on the terrain.
														Quaternion rotation = Quaternion.FromToRotation(Vector3.up, normal);
														Vector3 forward = rotation * Vector3.forward;
														Vector3 right = rotation * Vector3.right;
														Vector4 scaleRange = vegeScaleRanges[(int)vegeData.protoId];
														Vector3 basePos = normal * height;
														Vector3 offsetDir = (right * offsetX + forward * offsetY).normalized;
														float offsetLength = distance * spread;
														Vector3 offset = offsetDir * (offsetLength * cellSize);
														// scaleY spans 1 - x to 1 + y of the prototype's
														// range vector; for example, x 0.2 and y 0.3 give
														// 0.8 to 1.3. scaleXZ uses z and w in the same way
														// and is then multiplied by scaleY.
														float scaleY = scaleRandY * (scaleRange.x + scaleRange.y) + (1f - scaleRange.x);
														float scaleXZ = (scaleRandXZ * (scaleRange.z + scaleRange.w) + (1f - scaleRange.z)) * scaleY;
														vegeData.pos = (basePos + offset).normalized;
														height = data.QueryHeight(vegeData.pos);
														vegeData.pos *= height;
														// The plant stands upright on the sphere at its
														// final position and is spun by the random angle
														// about its up axis.
														vegeData.rot = Quaternion.FromToRotation(Vector3.up, vegeData.pos.normalized) * Quaternion.AngleAxis(angle, Vector3.up);
														vegeData.scl = new Vector3(scaleXZ, scaleY, scaleXZ);
														vegeData.modelIndex = (short)vegeProtos[(int)vegeData.protoId].ModelIndex;
														vegeData.hp = vegeHps[(int)vegeData.protoId];
														// vegeIds[i] keeps the id of the last plant added
														// for this cell, so any detail plant placed below
														// replaces it.
														int vegeId = data.AddVegeData(vegeData);
														data.vegeIds[i] = (ushort)vegeId;
													}
													if (chance < detailThreshold && detailProtos != null && detailProtos.Length > 0)
													{
														vegeData.protoId = (short)detailProtos[(int)(pick * (double)detailProtos.Length)];
														Quaternion detailRotation = Quaternion.FromToRotation(Vector3.up, normal);
														Vector3 detailForward = detailRotation * Vector3.forward;
														Vector3 detailRight = detailRotation * Vector3.right;
														Vector4 detailScaleRange = vegeScaleRanges[(int)vegeData.protoId];
														for (int j = 0; j < detailCount; j++)
														{
															float detailOffsetX = (float)vegeRandom.NextDouble() - 0.5f;
															float detailOffsetY = (float)vegeRandom.NextDouble() - 0.5f;
															float detailDistance = (float)Math.Sqrt(vegeRandom.NextDouble());
															float detailAngle = (float)vegeRandom.NextDouble() * 360f;
															float detailScaleRandXZ = (float)vegeRandom.NextDouble();
															float detailScaleRandY = (float)vegeRandom.NextDouble();
															// height may already hold the value queried for the
															// main plant. It sets the radius at which the
															// tangent offset is added, and so how far the
															// normalised direction moves.
															Vector3 detailBasePos = normal * height;
															Vector3 detailOffsetDir = (detailRight * detailOffsetX + detailForward * detailOffsetY).normalized;
															float detailOffsetLength = detailDistance * detailSpread;
															Vector3 detailOffset = detailOffsetDir * (detailOffsetLength * cellSize);
															float detailScaleY = detailScaleRandY * (detailScaleRange.x + detailScaleRange.y) + (1f - detailScaleRange.x);
															float detailScaleXZ = (detailScaleRandXZ * (detailScaleRange.z + detailScaleRange.w) + (1f - detailScaleRange.z)) * detailScaleY;
															vegeData.pos = (detailBasePos + detailOffset).normalized;
															height = data.QueryHeight(vegeData.pos);
															vegeData.pos *= height;
															vegeData.rot = Quaternion.FromToRotation(Vector3.up, vegeData.pos.normalized) * Quaternion.AngleAxis(detailAngle, Vector3.up);
															vegeData.scl = new Vector3(detailScaleXZ, detailScaleY, detailScaleXZ);
															vegeData.modelIndex = (short)vegeProtos[(int)vegeData.protoId].ModelIndex;
															// Detail plants get hp 1 instead of their
															// prototype's hp.
															vegeData.hp = 1;
															int detailVegeId = data.AddVegeData(vegeData);
															data.vegeIds[i] = (ushort)detailVegeId;
														}
													}
												}
											}
										}
									}
								}
							}
						}
					}
				}
			}
		}
	}
	/// <summary>
	/// Returns the absolute difference of two heights.
	/// </summary>
	private static float diff(float a, float b)
	{
		return (a > b) ? (a - b) : (b - a);
	}
}
