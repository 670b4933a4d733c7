/*
 * Marks every resource of each piece named in the RecoverAllMats setting as recoverable, logging
 * an error for and skipping any name with no Piece prefab.
 */
namespace ZenConstruction.Section;

static class RecoverAllMats
{
  public static void SetupPrefabs()
  {
    foreach (var prefabName in Configs.RecoverAllMats.Value)
    {
      var prefab = Zen.Lib.GlobalStatic.GetPrefab<Piece>(prefabName);
      if (prefab == null)
      {
        Logger.Error("Prefab " + prefabName + " not found");
        continue;
      }

      foreach (var res in prefab.m_resources)
      {
        res.m_recover = true;
      }
    }
  }
}
