/*
 * Copies data models downloaded from the API into Game database records, either refreshing a
 * stored record or creating a new one. Creation reuses the update path, so both fill the same
 * fields.
 */
using TELVIRIX.Data.ApiConnection;
using TELVIRIX.Data.Database.Models;

namespace TELVIRIX.Data;

internal static class Converter
{
    /// <summary>
    /// Assigns existing game's properties with newly downloaded one.
    /// </summary>
    /// <param name="game">Game to update</param>
    /// <param name="gameDataModel">Object to copy from</param>
    internal static void UpdateDbFromApi(ref Game game, GameDataModel gameDataModel)
    {
        game.TitleId = gameDataModel.TitleId;
        game.TitleName = gameDataModel.Name;
        game.AppType = (Common.AppType)gameDataModel.AppType;
        // Both lists are replaced, not merged, so entries no longer in the data model disappear.
        // Detected and TelvirixGameDetectionStatus are left untouched and keep their stored
        // values.
        game.TelvirixGameDetectionActions = [];
        game.TelvirixGameStartupArguments = [];
        foreach (var gameDetection in gameDataModel.DetectionActions)
        {
            var gameDetectionAction = new TelvirixGameDetection
            {
                ActionId = gameDetection.ActionId,
                Arguments = gameDetection.Arguments,
                Priority = gameDetection.Priority
            };
            game.TelvirixGameDetectionActions.Add(gameDetectionAction);
        }
        foreach (var gameStartupArgument in gameDataModel.StartupArguments)
        {
            // ToList gives each record its own copy of the restriction list.
            var gameStartupArgumentAction = new TelvirixGameStartupArgument
            {
                StarterId = gameStartupArgument.StarterId,
                Arguments = gameStartupArgument.Arguments,
                Priority = gameStartupArgument.Priority,
                DetectionRestriction = gameStartupArgument.DetectionRestriction.ToList(),
                Other = gameStartupArgument.Other
            };
            game.TelvirixGameStartupArguments.Add(gameStartupArgumentAction);
        }
    }

    internal static Game ConvertApiToDb(GameDataModel gameDataModel)
    {
        // TitleId and TitleName are required members, so they must be set in the initializer;
        // UpdateDbFromApi then assigns them again with the same values.
        var game = new Game{TitleId = gameDataModel.TitleId, TitleName = gameDataModel.Name};
        UpdateDbFromApi(ref game, gameDataModel);
        return game;
    }
}
