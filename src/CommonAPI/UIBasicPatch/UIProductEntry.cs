/*
 * Builds one row of the production statistics window for a single item, power pair or research
 * stat, drawing its history as a shader graph and printing peak, rate or total text. The owning
 * window calls OnEntryCreated and OnProductCreated or OnPowerCreated to allocate, then an Init
 * method to bind data, then the matching Update method to refresh. Each Update copies a 600-slot
 * ring window of the stat into CPU arrays, uploads them to compute buffers bound to statGraph's
 * material, and passes totals to ShowInText. Open and Close toggle visibility and the favorite
 * button handlers; Free and Destroy unbind or release.
 */
using System;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class UIProductEntry : ManualBehaviour
{
    [SerializeField] private Image itemIcon;

    [SerializeField] private UIButton favoriteBtn1;
    [SerializeField] private UIButton favoriteBtn2;
    [SerializeField] private UIButton favoriteBtn3;
    [SerializeField] private Text itemName;
    [SerializeField] private Text productLabel;
    [SerializeField] private Text consumeLabel;
    [SerializeField] private Text productText;
    [SerializeField] private Text consumeText;
    [SerializeField] private Text productUnitLabel;
    [SerializeField] private Text consumeUnitLabel;
    [SerializeField] private Text chargeCapacityText;
    [SerializeField] private Text energyConsumptionText;

    [SerializeField] private Text peakText;
    public RawImage statGraph;
    /// <summary>
    /// Colour given to any value text whose value is zero; productColor and consumeColor are used
    /// otherwise.
    /// </summary>
    [SerializeField] private Color zeroColor;
    [SerializeField] private Color productColor;
    [SerializeField] private Color consumeColor;
    [SerializeField] private UIProductionStatWindow productionStatWindow;

    public RectTransform rectTransform;

    /// <summary>
    /// Indexes both the item table lookup and the window's favoriteIds bit flags.
    /// </summary>
    public int itemId;
    public ProductStat productStat;
    public PowerStat powerStat;
    /// <summary>
    /// Set by InitProduct and cleared by Free; Open and Close do nothing while it is false.
    /// </summary>
    public bool isInit;
    public bool isOpen;

    private int showType;
    private const int PRODUCT = 1;
    private const int POWER = 2;
    private const int RESEARCH = 3;

    /// <summary>
    /// Holds the material last returned by GetModifiedMaterial; each Update call reassigns it
    /// before setting shader properties.
    /// </summary>
    private Material material;

    /// <summary>
    /// sb1 formats the product value, sb2 the consume value and sb3 the peak label; each is reused
    /// on every update.
    /// </summary>
    StringBuilder sb1;
    StringBuilder sb2;
    StringBuilder sb3;

    /// <summary>
    /// productBuffer backs the product graph, powerBuffer1 and powerBuffer2 back the generation and
    /// consumption graphs and research reuses powerBuffer1.
    /// </summary>
    ComputeBuffer productBuffer;
    ComputeBuffer powerBuffer1;
    ComputeBuffer powerBuffer2;

    /// <summary>
    /// 1200 slots: indices 0 to 599 hold the product window and 600 to 1199 the consumption window,
    /// both filled by ComputeCount.
    /// </summary>
    int[] productCounts;

    /// <summary>
    /// powerCounts1 receives generation (or research) energy and powerCounts2 consumption energy,
    /// 600 entries each.
    /// </summary>
    long[] powerCounts1;
    long[] powerCounts2;

    /// <summary>
    /// Per-level divisors that ShowInText applies to product totals for levels 0 to 4; research
    /// multiplies each by ONE_SECOND_TICK.
    /// </summary>
    private const double LEVEL_1_DIVISOR = 1;

    private const double LEVEL_2_DIVISOR = 10;

    private const double LEVEL_3_DIVISOR = 60;

    private const double LEVEL_4_DIVISOR = 600;

    private const double LEVEL_5_DIVISOR = 6000;

    /// <summary>
    /// Generation and consumption stats bound by InitPower and read by UpdatePower and the
    /// two-argument ComputeEnergy.
    /// </summary>
    PowerStat genPowerStat;
    PowerStat conPowerStat;

    public void OnEntryCreated(Material _material)
    {
        // Nine spaces with capacity 12 give StringBuilderUtility.WriteKMG a preset buffer to write
        // into at width 8.
        sb1 = new StringBuilder("         ", 12);
        sb2 = new StringBuilder("         ", 12);
        sb3 = new StringBuilder("         ", 12);

        // Five slots, one per time level 0 to 4; ShowInText needs this allocated, so this method
        // has to run before any Update call.
        LVDivisors = new double[5];

        statGraph.material = _material;
    }

    public void OnProductCreated()
    {
        int count = 1200;
        // Stride 4 matches one int per element, giving 600 product plus 600 consumption samples.
        productBuffer = new ComputeBuffer(count, 4);
        productCounts = new int[count];
    }

    public void OnPowerCreated()
    {
        int count = 600;

        // The arrays hold longs, so each buffer gets count * 2 four-byte elements: 1200 × 4 = 4800
        // bytes, exactly 600 longs of 8 bytes.
        powerBuffer1 = new ComputeBuffer(count * 2, 4);
        powerBuffer2 = new ComputeBuffer(count * 2, 4);

        powerCounts1 = new long[count];
        powerCounts2 = new long[count];
    }

    /// <summary>
    /// Binds the row to an item and shows it; the product buffers must already exist from
    /// OnProductCreated before UpdateProduct runs.
    /// </summary>
    public void InitProduct(int _itemId)
    {
        itemId = _itemId;
        isInit = true;
        gameObject.SetActive(true);
    }

    /// <summary>
    /// Unbinds data and hides the row but keeps buffers and arrays, so a later Init call can reuse
    /// the entry without reallocating.
    /// </summary>
    public void Free()
    {
        itemId = 0;
        productStat = null;
        powerStat = null;
        genPowerStat = null;
        conPowerStat = null;
        isInit = false;
        gameObject.SetActive(false);
    }

    public void Open()
    {
        // The handler is added here and removed in Close, so calls must alternate; opening twice
        // in a row would subscribe OnFavoriteButtonClick twice per button.
        if (isInit)
        {
            gameObject.SetActive(true);
            isOpen = true;
            favoriteBtn1.onClick += OnFavoriteButtonClick;
            favoriteBtn2.onClick += OnFavoriteButtonClick;
            favoriteBtn3.onClick += OnFavoriteButtonClick;
        }
    }

    public void Close()
    {
        if (isInit)
        {
            gameObject.SetActive(false);
            isOpen = false;
            favoriteBtn1.onClick -= OnFavoriteButtonClick;
            favoriteBtn2.onClick -= OnFavoriteButtonClick;
            favoriteBtn3.onClick -= OnFavoriteButtonClick;
        }
    }

    public void Destroy()
    {
        // Compute buffers hold GPU memory that Unity does not free on its own, so they are
        // released before the GameObject goes away.
        ReleaseBuffer();
        productCounts = null;
        powerCounts1 = null;
        powerBuffer2 = null;
        Destroy(gameObject);
    }

    public void ReleaseBuffer()
    {
        // Every step is null-checked, so this can run more than once, or on an entry that only
        // ever allocated product or power buffers.
        if (productBuffer != null)
        {
            productBuffer.Release();
            productBuffer = null;
        }

        if (powerBuffer1 != null)
        {
            powerBuffer1.Release();
            powerBuffer1 = null;
        }

        if (powerBuffer2 != null)
        {
            powerBuffer2.Release();
            powerBuffer2 = null;
        }

        if (productCounts != null)
        {
            productCounts = null;
        }

        if (powerCounts1 != null)
        {
            powerCounts1 = null;
        }

        if (powerCounts2 != null)
        {
            powerCounts2 = null;
        }
    }

    /// <summary>
    /// Refreshes an item row: favorite highlights, icon and name, the graph from productStat's ring
    /// buffers, the peak label and the rate or total text; productStat must be set because
    /// ComputeCount dereferences it without a check.
    /// </summary>
    public void UpdateProduct()
    {
        UpdateFavoriteButtonColor();

        int level = productionStatWindow.statTimeLevel;
        ItemProto item = LDB.items.Select(itemId);

        // With no item definition the method returns before touching the graph or text, so the row
        // keeps whatever it showed last.
        if (item == null)
        {
            return;
        }

        itemIcon.sprite = item.iconSprite;
        itemName.text = item.name;

        // Time level 0 to 4 maps to stat rows 1 to 5; level 5 gives 6, which only the totals below
        // read.
        int cumSteps = level + 1;

        statGraph.gameObject.SetActive(true);

        if (level != 5)
        {
            productLabel.text = "生产速率".Translate();
            consumeLabel.text = "消耗速率".Translate();
            productUnitLabel.text = "/min";
            consumeUnitLabel.text = "/min";

            // get max product count
            int consumptionIndex = cumSteps + 6;
            // Product samples come from row cumSteps and consumption from row cumSteps + 6; the
            // graph scales against the larger of the two maxima.
            int productCount = ComputeCount(cumSteps, true);
            int consumeCount = ComputeCount(consumptionIndex, false);
            float maxCount1 = productCount > consumeCount ? productCount : consumeCount;

            // ComputeCount has just filled both halves of productCounts, so one upload carries
            // both curves.
            productBuffer.SetData(productCounts);

            // The shader gets the unscaled slot maximum so the curve normalises against raw sample
            // values; the scaling below changes only the printed peak.
            material = statGraph.GetModifiedMaterial(statGraph.material);
            material.SetFloat("_MaxCount1", maxCount1);
            material.SetBuffer("_Buffer1", productBuffer);

            // Level 0 multiplies by 600, 1 by 60, 2 by 10, 3 leaves it and 4 takes a tenth; for
            // example a slot maximum of 5 at level 0 prints as 3000.
            if (level == 0)
            {
                maxCount1 *= 600;
            }
            else if (level == 1)
            {
                maxCount1 *= 60;
            }
            else if (level == 2)
            {
                maxCount1 *= 10;
            }
            else if (level == 4)
            {
                maxCount1 *= (float)0.1;
            }

            StringBuilderUtility.WriteKMG(sb3, 8, (long)maxCount1, true);
            peakText.text = sb3.ToString();
        }
        else
        {
            productLabel.text = "生产总量".Translate();
            consumeLabel.text = "消耗总量".Translate();
            productUnitLabel.text = string.Empty;
            consumeUnitLabel.text = string.Empty;

            // get max total count
            int alternativeLevel = -1;
            // For the all-time view the graph borrows the time level that fits the elapsed ticks:
            // at most 3600 gives 0, 36000 gives 1, 216000 gives 2, 2160000 gives 3, anything
            // larger 4; for example tick 50000 selects level 2.
            long gameTick = GameMain.gameTick;
            if (gameTick <= 3600L)
            {
                alternativeLevel = 0;
            }
            else if (gameTick <= 36000L)
            {
                alternativeLevel = 1;
            }
            else if (gameTick <= 216000L)
            {
                alternativeLevel = 2;
            }
            else if (gameTick <= 2160000L)
            {
                alternativeLevel = 3;
            }
            else
            {
                alternativeLevel = 4;
            }

            if (alternativeLevel != -1)
            {
                int alternativeCumSteps = alternativeLevel + 1;
                int consumptionIndex = alternativeCumSteps + 6;
                int productCount = ComputeCount(alternativeCumSteps, true);
                int consumeCount = ComputeCount(consumptionIndex, false);
                float maxCount1 = productCount > consumeCount ? productCount : consumeCount;

                productBuffer.SetData(productCounts);

                material = statGraph.GetModifiedMaterial(statGraph.material);
                material.SetFloat("_MaxCount1", maxCount1);
                material.SetBuffer("_Buffer1", productBuffer);

                if (alternativeLevel == 0)
                {
                    maxCount1 *= 600;
                }
                else if (alternativeLevel == 1)
                {
                    maxCount1 *= 60;
                }
                else if (alternativeLevel == 2)
                {
                    maxCount1 *= 10;
                }
                else if (alternativeLevel == 4)
                {
                    maxCount1 *= (float)0.1;
                }

                StringBuilderUtility.WriteKMG(sb3, 8, (long)maxCount1, true);
                peakText.text = sb3.ToString();
            }
            else
            {
                statGraph.gameObject.SetActive(false);
            }
        }

        double total1 = 0;
        double total2 = 0;

        if (productStat != null)
        {
            // Totals use rows cumSteps and cumSteps + 7, so at level 5 they read total[6] and
            // total[13] while the graph uses the borrowed level.
            total1 = productStat.total[cumSteps];
            total2 = productStat.total[cumSteps + 7];
        }

        // ShowInText takes absolute values and, below level 5, divides by the level's divisor
        // before formatting.
        ShowInText(PRODUCT, level, total1, total2);
    }

    /// <summary>
    /// Copies one 600-slot row of productStat.count into productCounts in age order and returns its
    /// largest value, or 0 if no value is positive.
    /// </summary>
    public int ComputeCount(int cs, bool isProduct)
    {
        // The cursor is an absolute index into count and must lie inside row cs for the single
        // wrap below to stay within the row.
        int cursor = productStat.cursor[cs];
        int start = cs * 600;
        int end = start + 600 - 1;
        int max = 0;

        // Reading starts at the cursor and runs forward 600 slots; for cs 2 (slots 1200 to 1799)
        // and cursor 1500, j 0 reads 1500, j 299 reads 1799 and j 300 wraps to 1200.
        for (int j = 0; j < 600; j++)
        {
            int index = cursor + j;

            if (index > end)
            {
                // wrap around
                index -= 600;
            }

            // The flag picks the half of productCounts: product samples land in 0 to 599,
            // consumption in 600 to 1199, matching the 1200-slot buffer.
            if (isProduct)
            {
                productCounts[j] = productStat.count[index];
                max = productCounts[j] > max ? productCounts[j] : max;
            }
            else
            {
                productCounts[j + 600] = productStat.count[index];
                max = productCounts[j + 600] > max ? productCounts[j + 600] : max;
            }
        }

        return max;
    }

    /// <summary>
    /// Toggles one favorite bit for this item; data is the clicked button's bit value 1, 2 or 4.
    /// </summary>
    public void OnFavoriteButtonClick(int data)
    {
        int favId = productionStatWindow.production.favoriteIds[itemId];

        // If the bit is already set, data is negated so the addition below clears it; otherwise
        // adding sets it. For example favId 5 with a click of 4 yields -4 and stores 1.
        if (data == 1)
        {
            if ((favId & 1) == 0)
            {
                data = data;
            }
            else
            {
                data = -data;
            }
        }
        else if (data == 2)
        {
            if ((favId & 2) == 0)
            {
                data = data;
            }
            else
            {
                data = -data;
            }
        }
        else if (data == 4)
        {
            if ((favId & 4) == 0)
            {
                data = data;
            }
            else
            {
                data = -data;
            }
        }


        favId += data;
        productionStatWindow.production.favoriteIds[itemId] += data;
        // Recomputes the window's entry list so the change to the favorite flags takes effect.
        productionStatWindow.ComputeDisplayEntries();
    }

    /// <summary>
    /// Each button lights when its bit (1, 2 or 4) is set in the item's favorite flags.
    /// </summary>
    public void UpdateFavoriteButtonColor()
    {
        int favId = productionStatWindow.production.favoriteIds[itemId];
        favoriteBtn1.highlighted = (favId & 1) != 0;
        favoriteBtn2.highlighted = (favId & 2) != 0;
        favoriteBtn3.highlighted = (favId & 4) != 0;
    }

    /// <summary>
    /// Binds the generation and consumption stats for UpdatePower; the power buffers must already
    /// exist from OnPowerCreated.
    /// </summary>
    public void InitPower(PowerStat _genPowerStat, PowerStat _conPowerStat)
    {
        this.genPowerStat = _genPowerStat;
        this.conPowerStat = _conPowerStat;
        gameObject.SetActive(true);
    }

    /// <summary>
    /// Only allocated by InitChargeStringBuilder; while it is null UpdatePower leaves the charge
    /// text fields untouched.
    /// </summary>
    StringBuilder sb4;

    public const int ONE_SECOND_TICK = 60;

    /// <summary>
    /// Assigned from outside this class and only printed by UpdatePower.
    /// </summary>
    public long chargeCapacity;

    public void InitChargeStringBuilder()
    {
        sb4 = new StringBuilder("         ", 12);
    }

    /// <summary>
    /// Refreshes a power row: both energy graphs, the peak label, the charge texts and a 60-sample
    /// sum of generation and consumption.
    /// </summary>
    public void UpdatePower()
    {
        int level = productionStatWindow.statTimeLevel;

        double total1 = 0;
        double total2 = 0;

        int cumSteps = level + 1;

        // The generation call fills powerCounts1 and the consumption call fills powerCounts2, so
        // both must run before the uploads below.
        long gen = ComputeEnergy(cumSteps, true);
        long con = ComputeEnergy(cumSteps, false);

        float maxCount = gen > con ? gen : con;

        powerBuffer1.SetData(powerCounts1);
        powerBuffer2.SetData(powerCounts2);

        // The shader again receives the unscaled maximum; only the printed peak is rescaled.
        material = statGraph.GetModifiedMaterial(statGraph.material);
        material.SetFloat("_MaxCount1", maxCount);
        material.SetBuffer("_Buffer1", powerBuffer1);
        material.SetBuffer("_Buffer2", powerBuffer2);

        // Level 0 multiplies by 10, 1 leaves it, 2 divides by 6, 3 by 60 and 4 by 600; for example
        // a maximum of 1200 at level 3 prints as 20.
        if (level == 0)
        {
            maxCount *= 10;
        }
        else if (level == 2)
        {
            maxCount /= 6;
        }
        else if (level == 3)
        {
            maxCount /= 60;
        }
        else if (level == 4)
        {
            maxCount /= 600;
        }

        StringBuilderUtility.WriteKMG(sb3, 8, (long)maxCount, true);
        peakText.text = sb3.ToString();

        // Sums the 60 newest entries of row 0 walking backwards from just before cursor[0]; with
        // cursor 5 the indices run 4, 3, 2, 1, 0, then wrap to 599 downward.
        for (int i = 0; i < ONE_SECOND_TICK; i++)
        {
            int cursor1 = genPowerStat.cursor[0];
            int cursor2 = conPowerStat.cursor[0];

            cursor1--;
            cursor2--;

            int index1 = cursor1 - i;
            int index2 = cursor2 - i;

            // A single +600 suffices because i stays below 60, provided cursor[0] is within 0 to
            // 599.
            if (index1 < 0)
            {
                index1 += 600;
            }

            if (index2 < 0)
            {
                index2 += 600;
            }

            total1 += genPowerStat.energy[index1];
            total2 += conPowerStat.energy[index2];
        }

        if (sb4 != null)
        {
            if (chargeCapacityText != null)
            {
                // A positive capacity is written through WriteKMG in productColor; zero or less is
                // printed with ToString and zeroColor.
                if (chargeCapacity > 0)
                {
                    StringBuilderUtility.WriteKMG(sb4, 8, chargeCapacity, true);
                    chargeCapacityText.text = sb4.ToString();
                }
                else
                {
                    chargeCapacityText.text = chargeCapacity.ToString();
                }
                chargeCapacityText.color = chargeCapacity > 0 ? productColor : zeroColor;
            }

            // Shows chargeCapacity with the same formatting and colouring as the charge text
            // above.
            if (energyConsumptionText != null)
            {
                if (chargeCapacity > 0)
                {
                    StringBuilderUtility.WriteKMG(sb4, 8, chargeCapacity, true);
                    energyConsumptionText.text = sb4.ToString();
                }
                else
                {
                    energyConsumptionText.text = chargeCapacity.ToString();
                }
                energyConsumptionText.color = chargeCapacity > 0 ? productColor : zeroColor;
            }
        }

        // POWER skips ShowInText's divisors, so these 60-entry sums are formatted as they stand.
        ShowInText(POWER, level, total1, total2);
    }

    /// <summary>
    /// Same windowed copy as ComputeCount but over long energy samples, writing generation to
    /// powerCounts1 and consumption to powerCounts2 and returning the window maximum.
    /// </summary>
    public long ComputeEnergy(int cs, bool isGen)
    {
        PowerStat powerStat = isGen ? genPowerStat : conPowerStat;
        int cursor = isGen ? powerStat.cursor[cs] : powerStat.cursor[cs];

        int start = cs * 600;
        int end = start + 600 - 1;
        long max = 0;

        for (int j = 0; j < 600; j++)
        {
            int index = cursor + j;

            if (index > end)
            {
                // wrap around
                index -= 600;
            }

            long energy = powerStat.energy[index];

            if (isGen)
            {
                powerCounts1[j] = energy;
            }
            else
            {
                powerCounts2[j] = energy;
            }
            max = energy > max ? energy : max;
        }

        return max;
    }

    /// <summary>
    /// Single-stat variant over the powerStat field, used by research; it always writes
    /// powerCounts1.
    /// </summary>
    public long ComputeEnergy(int cs)
    {
        int cursor = powerStat.cursor[cs];

        int start = cs * 600;
        int end = start + 600 - 1;
        long max = 0;

        for (int j = 0; j < 600; j++)
        {
            int index = cursor + j;

            if (index > end)
            {
                // wrap around
                index -= 600;
            }

            long energy = powerStat.energy[index];
            powerCounts1[j] = energy;
            max = energy > max ? energy : max;
        }

        return max;
    }

    /// <summary>
    /// Binds the research stat; UpdateResearch reads it through ComputeEnergy without a null check,
    /// so this must come first.
    /// </summary>
    public void InitResearch(PowerStat _powerStat)
    {
        this.powerStat = _powerStat;
        gameObject.SetActive(true);
    }

    /// <summary>
    /// Refreshes a research row: one graph from powerCounts1, the peak label and one total, with
    /// the consume side passed as zero.
    /// </summary>
    public void UpdateResearch()
    {
        int level = productionStatWindow.statTimeLevel;

        int cumSteps = level + 1;

        long currentCount = ComputeEnergy(cumSteps);

        float maxCount = currentCount;

        powerBuffer1.SetData(powerCounts1);

        material = statGraph.GetModifiedMaterial(statGraph.material);
        material.SetFloat("_MaxCount1", maxCount);
        material.SetBuffer("_Buffer1", powerBuffer1);

        // Same per-level peak scaling as UpdatePower.
        if (level == 0)
        {
            maxCount *= 10;
        }
        else if (level == 2)
        {
            maxCount /= 6;
        }
        else if (level == 3)
        {
            maxCount /= 60;
        }
        else if (level == 4)
        {
            maxCount /= 600;
        }

        StringBuilderUtility.WriteKMG(sb3, 8, (long)maxCount, true);
        peakText.text = sb3.ToString();

        double total1 = 0;

        // The total for the current level is divided in ShowInText by the level's divisor times
        // 60; at level 0 a total of 600 becomes 10.
        if (powerStat != null)
        {
            total1 = powerStat.total[level + 1];
        }

        ShowInText(RESEARCH, level, total1, 0);
    }

    /// <summary>
    /// Unlike the other Init methods this does not activate the GameObject, and isInit stays as it
    /// was.
    /// </summary>
    public void InitDyson(ProductStat _productStat)
    {
        itemId = _productStat.itemId;
        productStat = _productStat;
    }

    /// <summary>
    /// Mirrors UpdateProduct without the item icon, name or favorites, and handles a null
    /// productStat by drawing an empty graph and a peak of "0".
    /// </summary>
    public void UpdateDyson()
    {
        int level = productionStatWindow.statTimeLevel;
        int cumSteps = level + 1;

        statGraph.gameObject.SetActive(true);

        if (level != 5)
        {
            productLabel.text = "生产速率".Translate();
            consumeLabel.text = "消耗速率".Translate();
            productUnitLabel.text = "/min";
            consumeUnitLabel.text = "/min";

            if (productStat != null)
            {
                int consumptionIndex = cumSteps + 6;
                int productCount = ComputeCount(cumSteps, true);
                int consumeCount = ComputeCount(consumptionIndex, false);
                float maxCount1 = productCount > consumeCount ? productCount : consumeCount;

                productBuffer.SetData(productCounts);

                material = statGraph.GetModifiedMaterial(statGraph.material);
                material.SetFloat("_MaxCount1", maxCount1);
                // Only this path sets _BigImage; the other paths leave whatever value the material
                // already holds.
                material.SetFloat("_BigImage", 1);
                material.SetBuffer("_Buffer1", productBuffer);

                if (level == 0)
                {
                    maxCount1 *= 600;
                }
                else if (level == 1)
                {
                    maxCount1 *= 60;
                }
                else if (level == 2)
                {
                    maxCount1 *= 10;
                }
                else if (level == 4)
                {
                    maxCount1 *= (float)0.1;
                }

                StringBuilderUtility.WriteKMG(sb3, 8, (long)maxCount1, true);
                peakText.text = sb3.ToString();
            }
            else
            {
                // Zeroing the array before upload keeps the graph from showing samples left from a
                // previously bound stat.
                Array.Clear(productCounts, 0, productCounts.Length);
                int count = 0;
                productBuffer.SetData(productCounts);

                material = statGraph.GetModifiedMaterial(statGraph.material);
                material.SetFloat("_MaxCount1", count);
                material.SetBuffer("_Buffer1", productBuffer);

                peakText.text = "0";
            }
        }
        else
        {
            productLabel.text = "生产总量".Translate();
            consumeLabel.text = "消耗总量".Translate();
            productUnitLabel.text = string.Empty;
            consumeUnitLabel.text = string.Empty;

            // Borrows a time level from the elapsed ticks with the same thresholds as
            // UpdateProduct.
            if (productStat != null)
            {
                // get max total count
                int alternativeLevel = -1;
                long gameTick = GameMain.gameTick;
                if (gameTick <= 3600L)
                {
                    alternativeLevel = 0;
                }
                else if (gameTick <= 36000L)
                {
                    alternativeLevel = 1;
                }
                else if (gameTick <= 216000L)
                {
                    alternativeLevel = 2;
                }
                else if (gameTick <= 2160000L)
                {
                    alternativeLevel = 3;
                }
                else
                {
                    alternativeLevel = 4;
                }

                if (alternativeLevel != -1)
                {
                    int alternativeCumSteps = alternativeLevel + 1;
                    int consumptionIndex = alternativeCumSteps + 6;
                    int productCount = ComputeCount(alternativeCumSteps, true);
                    int consumeCount = ComputeCount(consumptionIndex, false);
                    float maxCount1 = productCount > consumeCount ? productCount : consumeCount;

                    productBuffer.SetData(productCounts);

                    material = statGraph.GetModifiedMaterial(statGraph.material);
                    material.SetFloat("_MaxCount1", maxCount1);
                    material.SetBuffer("_Buffer1", productBuffer);

                    if (alternativeLevel == 0)
                    {
                        maxCount1 *= 600;
                    }
                    else if (alternativeLevel == 1)
                    {
                        maxCount1 *= 60;
                    }
                    else if (alternativeLevel == 2)
                    {
                        maxCount1 *= 10;
                    }
                    else if (alternativeLevel == 4)
                    {
                        maxCount1 *= (float)0.1;
                    }

                    StringBuilderUtility.WriteKMG(sb3, 8, (long)maxCount1, true);
                    peakText.text = sb3.ToString();
                }
                else
                {
                    statGraph.gameObject.SetActive(false);
                }
            }
            else
            {
                Array.Clear(productCounts, 0, productCounts.Length);
                int count = 0;
                productBuffer.SetData(productCounts);

                material = statGraph.GetModifiedMaterial(statGraph.material);
                material.SetFloat("_MaxCount1", count);
                material.SetBuffer("_Buffer1", productBuffer);

                peakText.text = "0";
            }
        }

        double total1 = 0;
        double total2 = 0;

        if (productStat != null)
        {
            total1 = productStat.total[cumSteps];
            total2 = productStat.total[cumSteps + 7];
        }

        ShowInText(PRODUCT, level, total1, total2);
    }

    /// <summary>
    /// Formats the two values for the row's product and consume texts, with precision chosen by the
    /// window's time level; t1 and t2 are made non-negative first.
    /// </summary>
    public void ShowInText(int showType, int level, double t1, double t2)
    {
        if (t1 < 0)
        {
            t1 = -t1;
        }

        if (t2 < 0)
        {
            t2 = -t2;
        }

        // Only product and research values are divided, and only below level 5; power sums and
        // all-time totals pass through unchanged.
        if (level != 5 && showType != POWER)
        {
            if (showType == PRODUCT)
            {
                // The table is refilled on every call because product and research share it with
                // different scales; at level 2 a product total of 1200 becomes 20.
                LVDivisors[0] = LEVEL_1_DIVISOR;
                LVDivisors[1] = LEVEL_2_DIVISOR;
                LVDivisors[2] = LEVEL_3_DIVISOR;
                LVDivisors[3] = LEVEL_4_DIVISOR;
                LVDivisors[4] = LEVEL_5_DIVISOR;
            }
            else if (showType == RESEARCH)
            {
                // Research divisors become 60, 600, 3600, 36000 and 360000.
                int seconds = ONE_SECOND_TICK;
                LVDivisors[0] = LEVEL_1_DIVISOR * seconds;
                LVDivisors[1] = LEVEL_2_DIVISOR * seconds;
                LVDivisors[2] = LEVEL_3_DIVISOR * seconds;
                LVDivisors[3] = LEVEL_4_DIVISOR * seconds;
                LVDivisors[4] = LEVEL_5_DIVISOR * seconds;
            }

            // Only the entry at index level is applied, so level must be 0 to 4 for any division
            // to happen.
            for (int i = 0; i < LVDivisors.Length; i++)
            {
                if (level == i)
                {
                    t1 /= LVDivisors[i];
                    t2 /= LVDivisors[i];
                }
            }
        }

        // Format selection reads statTimeLevel rather than the level argument; the callers here
        // pass that same value.
        if (productionStatWindow.statTimeLevel == 5)
        {
            // All-time totals are truncated to whole numbers and always shown in the product and
            // consume colours, zero included.
            long numNum = (long)t1;
            StringBuilderUtility.WriteKMG(sb1, 8, numNum, true);
            productText.text = sb1.ToString();
            productText.color = productColor;

            long numNum2 = (long)t2;
            StringBuilderUtility.WriteKMG(sb2, 8, numNum2, true);
            consumeText.text = sb2.ToString();
            consumeText.color = consumeColor;
        }
        else if (productionStatWindow.statTimeLevel == 0)
        {
            // At level 0 any positive value is truncated before WriteKMG, so 2.7 shows as 2; zero
            // prints through ToString in zeroColor.
            if (t1 > 0)
            {
                long numNum = (long)t1;
                StringBuilderUtility.WriteKMG(sb1, 8, numNum, true);
                productText.text = sb1.ToString();
                productText.color = productColor;
            }
            else
            {
                string productCount = t1.ToString();
                productText.text = productCount;
                productText.color = zeroColor;
            }

            if (t2 > 0)
            {
                long numNum = (long)t2;
                StringBuilderUtility.WriteKMG(sb2, 8, numNum, true);
                consumeText.text = sb2.ToString();
                consumeText.color = consumeColor;
            }
            else
            {
                string consumeCount = t2.ToString();
                consumeText.text = consumeCount;
                consumeText.color = zeroColor;
            }
        }
        else if (productionStatWindow.statTimeLevel == 1)
        {
            // Level 1 uses WriteKMG from 10000, no decimals above 1000 and one decimal above 0, so
            // exactly 1000 prints as "1000.0".
            if (t1 >= 10000)
            {
                long numNum = (long)t1;
                StringBuilderUtility.WriteKMG(sb1, 8, numNum, true);
                productText.text = sb1.ToString();
                productText.color = productColor;
            }
            else if (t1 > 1000)
            {
                string productCount = t1.ToString("F0");
                productText.text = productCount;
                productText.color = productColor;
            }
            else if (t1 > 0)
            {
                string productCount = t1.ToString("F1");
                productText.text = productCount;
                productText.color = productColor;
            }
            else
            {
                string productCount = t1.ToString();
                productText.text = productCount;
                productText.color = zeroColor;
            }

            if (t2 >= 10000)
            {
                long numNum = (long)t2;
                StringBuilderUtility.WriteKMG(sb2, 8, numNum, true);
                consumeText.text = sb2.ToString();
                consumeText.color = consumeColor;
            }
            else if (t2 > 1000)
            {
                string consumeCount = t2.ToString("F0");
                consumeText.text = consumeCount;
                consumeText.color = consumeColor;
            }
            else if (t2 > 0)
            {
                string consumeCount = t2.ToString("F1");
                consumeText.text = consumeCount;
                consumeText.color = consumeColor;
            }
            else
            {
                string consumeCount = t2.ToString();
                consumeText.text = consumeCount;
                consumeText.color = zeroColor;
            }
        }
        else
        {
            // Levels 2 to 4 use WriteKMG from 10000, no decimals from 1000, one decimal from 100
            // and two below; for example 42.5 prints as "42.50".
            if (t1 >= 10000)
            {
                long numNum = (long)t1;
                StringBuilderUtility.WriteKMG(sb1, 8, numNum, true);
                productText.text = sb1.ToString();
                productText.color = productColor;
            }
            else if (t1 >= 1000)
            {
                string productCount = t1.ToString("F0");
                productText.text = productCount;
                productText.color = productColor;
            }
            else if (t1 >= 100)
            {
                string productCount = t1.ToString("F1");
                productText.text = productCount;
                productText.color = productColor;
            }
            else if (t1 > 0)
            {
                string productCount = t1.ToString("F2");
                productText.text = productCount;
                productText.color = productColor;
            }
            else
            {
                // After the absolute value only zero or NaN reach here, since every comparison on
                // NaN is false.
                string productCount = t1.ToString();
                productText.text = productCount;
                productText.color = zeroColor;
            }

            if (t2 >= 10000)
            {
                long numNum = (long)t2;
                StringBuilderUtility.WriteKMG(sb2, 8, numNum, true);
                consumeText.text = sb2.ToString();
                consumeText.color = consumeColor;
            }
            else if (t2 >= 1000)
            {
                string consumeCount = t2.ToString("F0");
                consumeText.text = consumeCount;
                consumeText.color = consumeColor;
            }
            else if (t2 >= 100)
            {
                string consumeCount = t2.ToString("F1");
                consumeText.text = consumeCount;
                consumeText.color = consumeColor;
            }
            else if (t2 > 0)
            {
                string consumeCount = t2.ToString("F2");
                consumeText.text = consumeCount;
                consumeText.color = consumeColor;
            }
            else
            {
                string consumeCount = t2.ToString();
                consumeText.text = consumeCount;
                consumeText.color = zeroColor;
            }
        }
    }

    /// <summary>
    /// Allocated by OnEntryCreated and rewritten by ShowInText before each use.
    /// </summary>
    private double[] LVDivisors;
}
