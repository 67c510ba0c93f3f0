/*
 * Holds one assembler's recipe state, steps it through a consume, work and output cycle, and saves
 * and loads that state in binary. SetRecipe copies the recipe's inputs and outputs from LDB into
 * parallel arrays and sets the entity's sign icon. UpdateNeeds marks each input slot whose served
 * stock is below five batches. Each InternalUpdate call consumes one batch of inputs when every
 * input is present, advances time by power times speed, and on completion adds the products to
 * produced if the per-type output limit allows it. Counts consumed and produced are added to the
 * registers indexed by item id, and SetPCState asks for energy only while work is in progress.
 */
using System.IO;

public struct AssemblerComponent
{
    public int id;
    public int entityId;
    public int pcId;
    public bool replicating;
    public bool outputing;
    public int speed;
    public int time;
    public int recipeId;
    public ERecipeType recipeType;
    public int timeSpend;
    public int[] requires;
    public int[] requireCounts;
    public int[] served;
    public int[] needs;
    public int[] products;
    public int[] productCounts;
    public int[] produced;

    public void Export(BinaryWriter w)
    {
        // Leading int written as zero; Import reads it and throws it away, so both sides must keep
        // this slot.
        w.Write(0);
        w.Write(id);
        w.Write(entityId);
        w.Write(pcId);
        w.Write(replicating);
        w.Write(outputing);
        w.Write(speed);
        w.Write(time);
        w.Write(recipeId);
        // The arrays are written only when a recipe is set, each as a length followed by its
        // elements; Import relies on recipeId to know whether they follow.
        if (recipeId > 0)
        {
            w.Write((int)recipeType);
            w.Write(timeSpend);
            w.Write(requires.Length);
            for (int i = 0; i < requires.Length; i++)
            {
                w.Write(requires[i]);
            }
            w.Write(requireCounts.Length);
            for (int i = 0; i < requireCounts.Length; i++)
            {
                w.Write(requireCounts[i]);
            }
            w.Write(served.Length);
            for (int i = 0; i < served.Length; i++)
            {
                w.Write(served[i]);
            }
            w.Write(needs.Length);
            for (int i = 0; i < needs.Length; i++)
            {
                w.Write(needs[i]);
            }
            w.Write(products.Length);
            for (int i = 0; i < products.Length; i++)
            {
                w.Write(products[i]);
            }
            w.Write(productCounts.Length);
            for (int i = 0; i < productCounts.Length; i++)
            {
                w.Write(productCounts[i]);
            }
            w.Write(produced.Length);
            for (int i = 0; i < produced.Length; i++)
            {
                w.Write(produced[i]);
            }
        }
    }

    public void Import(BinaryReader r)
    {
        r.ReadInt32();
        id = r.ReadInt32();
        entityId = r.ReadInt32();
        pcId = r.ReadInt32();
        replicating = r.ReadBoolean();
        outputing = r.ReadBoolean();
        speed = r.ReadInt32();
        time = r.ReadInt32();
        recipeId = r.ReadInt32();
        // Reads the arrays in the same order Export writes them. When recipeId is zero, the arrays
        // keep whatever they held before.
        if (recipeId > 0)
        {
            recipeType = (ERecipeType)r.ReadInt32();
            timeSpend = r.ReadInt32();
            int num = 0;
            num = r.ReadInt32();
            requires = new int[num];
            for (int i = 0; i < num; i++)
            {
                requires[i] = r.ReadInt32();
            }
            num = r.ReadInt32();
            requireCounts = new int[num];
            for (int i = 0; i < num; i++)
            {
                requireCounts[i] = r.ReadInt32();
            }
            num = r.ReadInt32();
            served = new int[num];
            for (int i = 0; i < num; i++)
            {
                served[i] = r.ReadInt32();
            }
            num = r.ReadInt32();
            needs = new int[num];
            for (int i = 0; i < num; i++)
            {
                needs[i] = r.ReadInt32();
            }
            num = r.ReadInt32();
            products = new int[num];
            for (int i = 0; i < num; i++)
            {
                products[i] = r.ReadInt32();
            }
            num = r.ReadInt32();
            productCounts = new int[num];
            for (int i = 0; i < num; i++)
            {
                productCounts[i] = r.ReadInt32();
            }
            num = r.ReadInt32();
            produced = new int[num];
            for (int i = 0; i < num; i++)
            {
                produced[i] = r.ReadInt32();
            }
        }
    }

    public void SetEmpty()
    {
        id = 0;
        entityId = 0;
        pcId = 0;
        replicating = false;
        outputing = false;
        speed = 0;
        time = 0;
        recipeId = 0;
        recipeType = ERecipeType.None;
        timeSpend = 0;
        requires = null;
        requireCounts = null;
        served = null;
        needs = null;
        products = null;
        productCounts = null;
        produced = null;
    }

    /// <summary>
    /// Changing the recipe always drops any batch in progress, because replicating, outputing and
    /// time are reset first. Unknown or non-positive ids take the else branch, which clears every
    /// array.
    /// </summary>
    public void SetRecipe(int recpId, SignData[] signPool)
    {
        replicating = false;
        outputing = false;
        time = 0;
        RecipeProto recipeProto = null;
        if(recpId > 0)
        {
            recipeProto = LDB.recipes.Select(recpId);
        }
        if(recipeProto != null)
        {
            recipeId = recipeProto.ID;
            recipeType = recipeProto.Type;
            // TimeSpend is scaled by 10000 so it can be compared with time, which grows by power
            // times speed on each update.
            timeSpend = recipeProto.TimeSpend * 10000;
            requires = new int[recipeProto.Items.Length];
            System.Array.Copy(recipeProto.Items, requires, requires.Length);
            requireCounts = new int[recipeProto.ItemCounts.Length];
            System.Array.Copy(recipeProto.ItemCounts, requireCounts, requireCounts.Length);
            // served and produced start at zero with one slot per input and output; the asserts
            // check that item and count arrays line up.
            served = new int[requireCounts.Length];
            Assert.True(requires.Length == requireCounts.Length);
            // needs has a fixed six slots, so UpdateNeeds reports at most the first six inputs.
            needs = new int[6];
            products = new int[recipeProto.Results.Length];
            System.Array.Copy(recipeProto.Results, products, products.Length);
            productCounts = new int[recipeProto.ResultCounts.Length];
            System.Array.Copy(recipeProto.ResultCounts, productCounts, productCounts.Length);
            produced = new int[productCounts.Length];
            Assert.True(products.Length == productCounts.Length);
            // signPool is indexed by entityId; icon type 2 with the recipe id shows the recipe,
            // and both values are zeroed when there is no recipe.
            signPool[entityId].iconId0 = (uint)recipeId;
            signPool[entityId].iconType = 2U;
        }
        else
        {
            recipeId = 0;
            recipeType = ERecipeType.None;
            timeSpend = 0;
            requires = null;
            requireCounts = null;
            served = null;
            needs = null;
            products = null;
            productCounts = null;
            produced = null;
            signPool[entityId].iconId0 = 0U;
            signPool[entityId].iconType = 0U;
        }
    }

    public void SetPCState(PowerConsumerComponent[] pcPool)
    {
        // Energy is requested only mid-batch: not while idle waiting for inputs, and not while
        // finished output is held back.
        pcPool[pcId].SetRequiredEnergy(replicating && !outputing);
    }

    public void UpdateNeeds()
    {
        int num = requires.Length;
        // A slot asks for its item until five batches are stocked; with requireCounts[0] = 2 it
        // stays wanted while served[0] < 10. A slot past the recipe's input count gets 0.
        needs[0] = (0 < num && served[0] < requireCounts[0] * 5) ? requires[0] : 0;
        needs[1] = (1 < num && served[1] < requireCounts[1] * 5) ? requires[1] : 0;
        needs[2] = (2 < num && served[2] < requireCounts[2] * 5) ? requires[2] : 0;
        needs[3] = (3 < num && served[3] < requireCounts[3] * 5) ? requires[3] : 0;
        needs[4] = (4 < num && served[4] < requireCounts[4] * 5) ? requires[4] : 0;
        needs[5] = (5 < num && served[5] < requireCounts[5] * 5) ? requires[5] : 0;
    }

    public uint InternalUpdate(float power, int[] productRegister, int[] consumeRegister)
    {
        // Below 0.1 power nothing advances; the method returns 0 and leaves time and stocks as
        // they were.
        if (power < 0.1f)
        {
            return 0U;
        }
        uint result = 0U;
        // Starting a batch is all or nothing: if any input is short, time resets to 0 and nothing
        // is consumed.
        if (!replicating)
        {
            for (int i = 0; i < requireCounts.Length; i++)
            {
                if (served[i] < requireCounts[i])
                {
                    time = 0;
                    return 0U;
                }
            }
            for (int i = 0; i < requireCounts.Length; i++)
            {
                int num = requireCounts[i];
                served[i] -= num;
                consumeRegister[requires[i]] += num;
            }
            replicating = true;
        }
        // result is 1 only on calls that actually add to time. Any excess over timeSpend is kept,
        // so a call can overshoot.
        if (replicating && !outputing)
        {
            if (time < timeSpend)
            {
                time += (int)(power * (float)speed);
                result = 1U;
            }
            if (time >= timeSpend)
            {
                outputing = true;
            }
        }
        if (outputing)
        {
            // Output is held back while the buffer is too full; the method returns 0 with
            // outputing still true, so the next call tries again without doing any more work.
            if (recipeType == ERecipeType.Smelt)
            {
                for (int i = 0; i < productCounts.Length; i++)
                {
                    // Smelt allows a total up to 100: with productCounts[i] = 1, output goes ahead
                    // while produced[i] is at most 99.
                    if (produced[i] + productCounts[i] > 100)
                    {
                        return 0U;
                    }
                }
            }
            else if (recipeType == ERecipeType.Assemble)
            {
                for (int i = 0; i < productCounts.Length; i++)
                {
                    // Assemble lets produced reach nine batches before blocking: with
                    // productCounts[i] = 2, output goes ahead until produced[i] exceeds 18.
                    if (produced[i] > productCounts[i] * 9)
                    {
                        return 0U;
                    }
                }
            }
            else if (recipeType == ERecipeType.Chemical)
            {
                for (int i = 0; i < productCounts.Length; i++)
                {
                    // Chemical, Refine, Particle and every other type share the same limit of
                    // nineteen batches.
                    if (produced[i] > productCounts[i] * 19)
                    {
                        return 0U;
                    }
                }
            }
            else if (recipeType == ERecipeType.Refine)
            {
                for (int i = 0; i < productCounts.Length; i++)
                {
                    if (produced[i] > productCounts[i] * 19)
                    {
                        return 0U;
                    }
                }
            }
            else if (recipeType == ERecipeType.Particle)
            {
                for (int i = 0; i < productCounts.Length; i++)
                {
                    if (produced[i] > productCounts[i] * 19)
                    {
                        return 0U;
                    }
                }
            }
            else
            {
                for (int i = 0; i < productCounts.Length; i++)
                {
                    if (produced[i] > productCounts[i] * 19)
                    {
                        return 0U;
                    }
                }
            }
            for (int i = 0; i < productCounts.Length; i++)
            {
                int num = productCounts[i];
                produced[i] += num;
                productRegister[products[i]] += num;
            }
            outputing = false;
            // Subtracting timeSpend instead of zeroing it carries any overshoot into the next
            // batch.
            time -= timeSpend;
            replicating = false;
            // Right after output, the next batch is started here if inputs allow it; if any input
            // is short, the carried time is dropped by resetting it to 0.
            for (int i = 0; i < requireCounts.Length; i++)
            {
                if (served[i] < requireCounts[i])
                {
                    time = 0;
                    return 0U;
                }
            }
            for (int i = 0; i < requireCounts.Length; i++)
            {
                int num = requireCounts[i];
                served[i] -= num;
                consumeRegister[requires[i]] += num;
            }
            replicating = true;
        }
        return result;
    }
}
