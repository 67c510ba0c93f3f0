/*
 * Gives access to the prototype databases. On first access each property creates its ProtoSet,
 * loads it from its Resources path and caches it, and later reads return the cached set. Nothing
 * loads until asked, so the first read of a set pays its load cost. ItemName and RecipeName look
 * up by id and give an empty string when no prototype matches.
 */
using System;

public static class LDB
{
	private static ProtoSet<ItemProto> _items;

	private static ProtoSet<RecipeProto> _recipes;

	private static ProtoSet<TechProto> _techs;

	private static ProtoSet<ModelProto> _models;

	private static ProtoSet<VeinProto> _veins;

	private static ProtoSet<VegeProto> _veges;

	private static ProtoSet<ThemeProto> _themes;

	private static ProtoSet<PlayerProto> _players;

	private static ProtoSet<TutorialProto> _tutorial;

	private static ProtoSet<AudioProto> _audios;

	private static ProtoSet<AdvisorTipProto> _advisorTips;

	private static StringProtoSet _strings;

	public static ProtoSet<ItemProto> items
	{
		get
		{
			// The backing field is never cleared in this class, so the set loads once and every
			// later read returns the same object.
			if (LDB._items == null)
			{
				LDB._items = new ProtoSet<ItemProto>();
				LDB._items.LoadFromResource("Prototypes/Items");
			}
			return LDB._items;
		}
	}

	public static ProtoSet<RecipeProto> recipes
	{
		get
		{
			if (LDB._recipes == null)
			{
				LDB._recipes = new ProtoSet<RecipeProto>();
				LDB._recipes.LoadFromResource("Prototypes/Recipes");
			}
			return LDB._recipes;
		}
	}

	public static ProtoSet<TechProto> techs
	{
		get
		{
			if (LDB._techs == null)
			{
				LDB._techs = new ProtoSet<TechProto>();
				LDB._techs.LoadFromResource("Prototypes/Techs");
			}
			return LDB._techs;
		}
	}

	public static ProtoSet<ModelProto> models
	{
		get
		{
			if (LDB._models == null)
			{
				LDB._models = new ProtoSet<ModelProto>();
				LDB._models.LoadFromResource("Prototypes/Models");
			}
			return LDB._models;
		}
	}

	public static ProtoSet<VeinProto> veins
	{
		get
		{
			if (LDB._veins == null)
			{
				LDB._veins = new ProtoSet<VeinProto>();
				LDB._veins.LoadFromResource("Prototypes/Veins");
			}
			return LDB._veins;
		}
	}

	public static ProtoSet<VegeProto> veges
	{
		get
		{
			if (LDB._veges == null)
			{
				LDB._veges = new ProtoSet<VegeProto>();
				LDB._veges.LoadFromResource("Prototypes/Veges");
			}
			return LDB._veges;
		}
	}

	public static ProtoSet<ThemeProto> themes
	{
		get
		{
			if (LDB._themes == null)
			{
				LDB._themes = new ProtoSet<ThemeProto>();
				LDB._themes.LoadFromResource("Prototypes/Themes");
			}
			return LDB._themes;
		}
	}

	public static ProtoSet<PlayerProto> players
	{
		get
		{
			if (LDB._players == null)
			{
				LDB._players = new ProtoSet<PlayerProto>();
				LDB._players.LoadFromResource("Prototypes/Players");
			}
			return LDB._players;
		}
	}

	public static ProtoSet<TutorialProto> tutorial
	{
		get
		{
			if (LDB._tutorial == null)
			{
				LDB._tutorial = new ProtoSet<TutorialProto>();
				LDB._tutorial.LoadFromResource("Prototypes/Tutorials");
			}
			return LDB._tutorial;
		}
	}

	public static ProtoSet<AudioProto> audios
	{
		get
		{
			if (LDB._audios == null)
			{
				LDB._audios = new ProtoSet<AudioProto>();
				LDB._audios.LoadFromResource("Prototypes/Audios");
			}
			return LDB._audios;
		}
	}

	public static ProtoSet<AdvisorTipProto> advisorTips
	{
		get
		{
			if (LDB._advisorTips == null)
			{
				LDB._advisorTips = new ProtoSet<AdvisorTipProto>();
				LDB._advisorTips.LoadFromResource("Prototypes/AdvisorTips");
			}
			return LDB._advisorTips;
		}
	}

	public static StringProtoSet strings
	{
		get
		{
			if (LDB._strings == null)
			{
				LDB._strings = new StringProtoSet();
				// Strings use StringProtoSet rather than ProtoSet but follow the same
				// load-on-first-use pattern.
				LDB._strings.LoadFromResource("Prototypes/Strings");
			}
			return LDB._strings;
		}
	}

	public static string ItemName(int id)
	{
		// An unknown id gives an empty string, so callers can show the result without a null
		// check.
		ItemProto itemProto = LDB.items.Select(id);
		if (itemProto == null)
		{
			return string.Empty;
		}
		return itemProto.name;
	}

	public static string RecipeName(int id)
	{
		// Same fallback as ItemName: an unknown recipe id gives an empty string.
		RecipeProto recipeProto = LDB.recipes.Select(id);
		if (recipeProto == null)
		{
			return string.Empty;
		}
		return recipeProto.name;
	}
}
