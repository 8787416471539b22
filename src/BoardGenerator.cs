/*
 * Builds a puzzle on the board by placing the toolbar's detonators, mines and stay-aliver pieces,
 * then records where the detonators went and hands them back to the toolbar.
 * GenerateMinesAndStayAlivers runs in phases: one detonator on the first start point, more
 * detonators only where they extend the lit area, mines on lit free cells, stay-alivers on unlit
 * free cells, a hint snapshot, and a reset. Detonators leave the toolbar through
 * RetrieveRandomDetonatorWithRandomDirection and return through ResetBoard. GetEmptyFieldList is
 * rerun after each placement because lighting changes as pieces are added, and one Random instance
 * serves every random choice.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

class BoardGenerator {

    private Board board;
    private ToolbarScript toolbar; 
    /// <summary>
    /// Single generator shared by every random pick of cell, toolbar slot and arrow direction.
    /// </summary>
    private System.Random rand = new System.Random();
    /// <summary>
    /// Board dimensions are read once in the constructor; every scan below loops rows over
    /// cellsCountY and columns over cellsCountX.
    /// </summary>
    private int cellsCountX;
    private int cellsCountY;
    private ApplicationModel applicationModel;

    public BoardGenerator(Board board, ToolbarScript toolbar) {
        this.board = board;
        this.toolbar = toolbar;
        cellsCountX = board.GetCellsCountX();
        cellsCountY = board.GetCellsCountY();
        // Looked up once here; Phase 3 needs it to choose the mine prefab for the current stage.
        applicationModel = GameObject.FindObjectOfType<ApplicationModel>();
    }

    /// <summary>
    /// Lifts every detonator off the main layer and adds it back to the toolbar, leaving mines,
    /// stay-alivers and the floor layer untouched. Each cell is cleared before the toolbar receives
    /// its detonator.
    /// </summary>
    internal void ResetBoard() {
        for (int r = 0; r < cellsCountY; r++) {
            for (int c = 0; c < cellsCountX; c++) {
                BoardPiece piece = board.board[Board.BOARD_LAYER_MAIN][r][c];
                if (piece != null && piece.GetBoardPieceType() == BoardPieceType.Detonator) {
                    DetonatorScript detonator = (DetonatorScript)piece;
                    board.SetBoard(c, r, null);
                    toolbar.AddDetonator(detonator, false,true);
                }
            }
        }
    }

    /// <summary>
    /// Picks the startRand-th toolbar slot among slots 0 to 7, counting only slots whose count is
    /// above zero. Example: startRand 1 with slot 0 empty and slots 1 and 3 filled; slot 1
    /// decrements it to 0, slot 2 is skipped, and slot 3 is taken. Returns null when the loop ends
    /// first.
    /// </summary>
    private DetonatorScript RetrieveRandomDetonatorWithRandomDirection() {
        int detonatorTypeCount = toolbar.GetDetonatorsTypeCount();
        int startRand = rand.Next(detonatorTypeCount);

        for (int i = 0; i < 8; i++) {
            if (toolbar.GetDetonatorsCount(i) > 0) {
                if (startRand == 0) {
                    DetonatorScript detonator = toolbar.RetrieveDetonator(i, true);
                    if (detonator.GetDetonatorType() == DetonatorType.ArrowDetonator ||
                        detonator.GetDetonatorType() == DetonatorType.MirrorArrowDetonator) {
                        // Arrow-style detonators get one of four directions; adding 1 maps 0..3
                        // onto Directions values 1..4.
                        int randDirection = rand.Next(4);
                        detonator.SetDirection((Directions)(1 + randDirection));
                    }
                    return detonator;
                }
                startRand--;
            }
        }

        return null;
    }

    //lightened == false && notLightened == true - only not lightened
    //lightened == true && notLightened == false - only lightened
    private List<Vector2> GetEmptyFieldList(bool lightened, bool notLightened) {
        // Collects free cells, meaning an EmptyField floor piece with nothing on the main layer. A
        // cell counts as lit if it is lighted or is a starting field, and it is returned when that
        // matches the lightened flag; x holds the column and y the row.
        List<Vector2> emptyFieldList = new List<Vector2>();
        for(int r=0; r<cellsCountY; r++) {
            for(int c=0; c<cellsCountX; c++) {
                BoardPiece detonator = board.board[Board.BOARD_LAYER_MAIN][r][c];
                BoardPiece emptyField = board.board[Board.BOARD_LAYER_FLOOR][r][c];

                if (emptyField && !detonator) {
                    if (emptyField.GetBoardPieceType() == BoardPieceType.EmptyField) {
                        if (emptyField.IsLighten() || ((EmptyFieldScript)emptyField).IsStartingField()) {
                            if (lightened) {
                                emptyFieldList.Add(new Vector2(c, r));    
                            }
                        }
                        else {
                            if (!lightened) {
                                emptyFieldList.Add(new Vector2(c, r));    
                            }
                        }
                    }
                }
            }
        }
        return emptyFieldList;
    }
   
    public void GenerateMinesAndStayAlivers(int minesCount, int stayAliverCount) {
        // Phase 1. Put detonator on starting field

        try
        {
            // Seeds the board with one detonator on start point 0 and relights, so Phase 2 has lit
            // cells to choose from.
            var spawnPoint = board.GetStartPoint(0);
            DetonatorScript detonator = RetrieveRandomDetonatorWithRandomDirection();
            board.SetBoard((int)spawnPoint.x, (int)spawnPoint.y, detonator);
            detonator.SetPosOnGrid((int)spawnPoint.x, (int)spawnPoint.y);
            detonator.SetParent(board);
            board.UpdateLights(true, true);
        }
        catch (Exception e)
        {
          // Each phase has its own try/catch, so a failure is logged without the exception and
          // later phases still run on whatever was placed.
          Debug.LogError("GenerateMinesAndStayAlivers. Phase 1 crashed");
        }


        // Phase 2. Put rest of detonators only on lighten fields
        // Fields that wil lighten after placing item we will ignore it (not to create explosive lab)
        // And we will check it by putting detonator - calculate light - remove detonator - calculate light
        try
        {
            // A rejected detonator goes back to the toolbar and its cell is not tried again until a
            // detonator is placed, so this loop ends once every detonator is placed or no lit free
            // cell is left to try. The detonators left stay in the toolbar.
            List<Vector2> rejectedFields = new List<Vector2>();
            while (toolbar.GetDetonatorsCount() > 0) {
                List<Vector2> emptyFields = GetEmptyFieldList(true, false);
                // Counted before rejected cells are removed so it compares like for like with the
                // full list recounted after placement.
                int lightenedFieldsCount = emptyFields.Count;
                emptyFields.RemoveAll(rejectedFields.Contains);
                if (emptyFields.Count <= 0) break;

                int randPos = rand.Next(emptyFields.Count);
                DetonatorScript detonator = RetrieveRandomDetonatorWithRandomDirection();
                board.SetBoard((int)emptyFields[randPos].x, (int)emptyFields[randPos].y, detonator);
                detonator.SetPosOnGrid((int)emptyFields[randPos].x, (int)emptyFields[randPos].y);
                detonator.SetParent(board);
                board.UpdateLights(true, true);

                List<Vector2> checkEmptyFields = GetEmptyFieldList(true, false);
                // The chosen cell leaves the lit free list once occupied, so the count holds only
                // if the detonator lights at least one new free cell. Example: 5 lit free cells
                // before; placing leaves 4 unless a new cell lights, so 4 < 5 rejects it and 5
                // keeps it.
                if (checkEmptyFields.Count < lightenedFieldsCount) {
                    //we have reduced light fields - we out generate field
                    board.SetBoard((int)emptyFields[randPos].x, (int)emptyFields[randPos].y, null);
                    toolbar.AddDetonator(detonator, false, true);
                    board.UpdateLights(true, true);
                    rejectedFields.Add(emptyFields[randPos]);
                } else {
                    // A kept detonator changes the lighting, so cells rejected earlier may now
                    // pass and are tried again.
                    rejectedFields.Clear();
                }
            }
        }
        catch (Exception e) {
            Debug.LogError("GenerateMinesAndStayAlivers. Phase 2 crashed");
        }

        // Phase 3. Put minesCount mines only on lighten fields
        try
        {
            // The free-cell list is rebuilt each iteration to reflect the previous placement; the
            // loop stops early when no lit free cell remains, so fewer than minesCount mines may
            // be placed.
            for (int i = 0; i < minesCount; i++) {
                List<Vector2> emptyFields = GetEmptyFieldList(true, false);
                if (emptyFields.Count <= 0) break;
                int randPos = rand.Next(emptyFields.Count);
                // The prefab array is indexed by stage minus one, so stage 1 uses element 0.
                board.CreateBoardPiece(board.minePrefab[applicationModel.GetCurrentStage() - 1],
                    (int)emptyFields[randPos].x,
                    (int)emptyFields[randPos].y);
            }
        }
        catch (Exception e) {
          Debug.LogError("GenerateMinesAndStayAlivers. Phase 3 crashed");
        }

        // Phase 4. Put stayAliverCount StayAliver prefabs
        try
        {
            for (int i = 0; i < stayAliverCount; i++) {
                // Unlike mines, stay-alivers go on free cells that are neither lit nor starting
                // fields.
                List<Vector2> emptyFields = GetEmptyFieldList(false, true);
                if (emptyFields.Count <= 0) break;
                int randPos = rand.Next(emptyFields.Count);
                board.CreateBoardPiece(board.stayAliverPrefab, 
                                        (int)emptyFields[randPos].x, 
                                        (int)emptyFields[randPos].y);
            }
        }
        catch (Exception e) {
            Debug.LogError("GenerateMinesAndStayAlivers. Phase 4 crashed");
        }

        try
        {
            // Phase 5 records each placed detonator's signature in the hint table at the same row
            // and column, before Phase 6 removes the detonators from the board.
            for (int r = 0; r < cellsCountY; r++)
            {
                for (int c = 0; c < cellsCountX; c++)
                {
                    BoardPiece piece = board.board[Board.BOARD_LAYER_MAIN][r][c];
                    if (piece && piece.GetBoardPieceType() == BoardPieceType.Detonator)
                    {
                        DetonatorScript detonator = (DetonatorScript)piece;
                        board.hintTable[r][c] = detonator.GetCharSignatureForMovableDetonator();
                    }
                }
            }
        }
        catch (Exception e)
        {
          Debug.LogError("GenerateMinesAndStayAlivers. Phase 5 crashed");
        }

        //Phase 6 complette all filds in toolbar and update bord light tiles
        try
        {
            // Must follow Phase 5, since ResetBoard clears the cells the hint table was read from.
            ResetBoard();
            toolbar.CorrectDetonators();
            // Relights after the detonators are gone so lit tiles match the emptied main layer.
            board.UpdateLights(true, true);
        }
        catch (Exception e)
        {
            Debug.LogError("GenerateMinesAndStayAlivers. Phase 6 crashed");
        }
    }
}
