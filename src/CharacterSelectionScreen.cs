/*
 * Runs the two-player character pick on a Bolt entity owned by the host. The host writes its own
 * pick straight into state, while the client sends CharSelectionEvent and the owner copies it into
 * SelectedCharClient. Once both picks exist, the owner destroys the entity after a pause. Detached
 * then starts the game on each peer with that peer's own pick.
 */
using System.Collections;
using UnityEngine;

public class CharacterSelectionScreen : Bolt.EntityEventListener<ICharacterSelectorState> {

    private Transform ownArrow;
    private Transform otherArrow;
    
    private bool startedGame;
    private PlayableCharacter selectedChar = PlayableCharacter.None;

    void Awake() {
        ownArrow = transform.Find("OwnArrow");
        otherArrow = transform.Find("OtherArrow");
    }
    
    public override void Attached() {
    }

    void Update() {
        //get selection from own input
        var selection = UpdateOwnSelection();
        
        // Only the owner may write state, so the client's pick goes through an event.
        if (entity.IsOwner) {
            if (selection >= 0 && CanUseSelection(selection)) {
                state.SelectedCharHost = selection;
            }
            UpdateArrowPositions(ownArrow, otherArrow);
        }
        else {
            if (selection >= 0 && CanUseSelection(selection)) {
                var evt = CharSelectionEvent.Create(entity);
                evt.Character = selection;
                evt.Send();
            }
            // The arguments swap on the client so that each player's ownArrow follows its own
            // pick.
            UpdateArrowPositions(otherArrow, ownArrow);
        }
    }

    public override void SimulateOwner() {
        if (startedGame) {
            return;
        }

        // Zero in state means no pick yet; single player needs no client pick.
        bool clientHasChoice = state.SelectedCharClient != 0 || BoltNetwork.IsSinglePlayer;
        bool hostHasChoice = state.SelectedCharHost != 0;
        if (clientHasChoice && hostHasChoice && !startedGame) {
            // startedGame is set inside GoAway, so this runs once until GoAway clears it.
            StartCoroutine(GoAway());
        }
    }

    private IEnumerator GoAway() {
        startedGame = true;
        yield return new WaitForSeconds(1.5f);
        // A pick taken back during the pause calls the start off until SimulateOwner sees both again.
        if (state.SelectedCharHost == 0 || (state.SelectedCharClient == 0 && !BoltNetwork.IsSinglePlayer)) {
            startedGame = false;
            yield break;
        }
        BoltNetwork.Destroy(gameObject);
    }

    private bool CanUseSelection(int choice) {
        var newChoice = (PlayableCharacter) choice;
        // Rejects repeating one's own pick and taking the other player's pick; clearing to None is
        // allowed whenever it differs from the own pick. For example, if the host holds Ghost and
        // the client presses Do, Ghost is refused.
        return newChoice != GetOwnSelectedChar() && (newChoice != GetOtherSelectedChar() || newChoice == PlayableCharacter.None);
    }
    

    private void UpdateArrowPositions(Transform host, Transform client) {

        var charHost = (PlayableCharacter) state.SelectedCharHost;
        var charClient = (PlayableCharacter) state.SelectedCharClient;
        
        var posHost = host.localPosition;
        var posClient = client.localPosition;
        switch (charHost) {
            case PlayableCharacter.Ghost:
                selectedChar = PlayableCharacter.Ghost;
                // Ghost sits left at -1.2, Digger sits right at 1.2, and None is centred.
                posHost.x = -1.2f;
                break;
            case PlayableCharacter.Digger:
                selectedChar = PlayableCharacter.Digger;
                posHost.x = 1.2f;
                break;
            case PlayableCharacter.None:
                selectedChar = PlayableCharacter.None;
                posHost.x = 0;
                break;
        }

        switch (charClient) {
            case PlayableCharacter.Ghost:
                selectedChar = PlayableCharacter.Ghost;
                posClient.x = -1.2f;
                break;
            case PlayableCharacter.Digger:
                selectedChar = PlayableCharacter.Digger;
                posClient.x = 1.2f;
                break;
            case PlayableCharacter.None:
                selectedChar = PlayableCharacter.None;
                posClient.x = 0f;
                break;
        }

        host.localPosition = posHost;
        client.localPosition = posClient;
    }
    
    private int UpdateOwnSelection() {
        // Jump clears the pick; -1 means no button was pressed this frame.
        if (App.input.GetButtonDown(Axis.Jump)) {
            return (int) PlayableCharacter.None;
        }
        if (App.input.GetButtonDown(Axis.Dig)) {
            return (int) PlayableCharacter.Digger;
        }
        if (App.input.GetButtonDown(Axis.Do)) {
            return (int) PlayableCharacter.Ghost;
        }

        return -1;
    }
    
    private PlayableCharacter GetOwnSelectedChar() {
        return entity.IsOwner ? (PlayableCharacter) state.SelectedCharHost : (PlayableCharacter) state.SelectedCharClient;
    }
    
    private PlayableCharacter GetOtherSelectedChar() {
        return entity.IsOwner ? (PlayableCharacter) state.SelectedCharClient : (PlayableCharacter) state.SelectedCharHost;
    }


    public override void OnEvent(CharSelectionEvent evt) {
        // The host drops any event that would give the client the host's pick.
        if (!entity.IsOwner || (int) GetOwnSelectedChar() == evt.Character) {
            return;
        }

        state.SelectedCharClient = evt.Character;
    }

    public override void Detached() {
        Debug.LogWarning("Spawning: " + GetOwnSelectedChar() + ", is host " + App.network.IsHosting);
        // Each peer starts with its own pick, read from the last synced state.
        App.game.StartGame(GetOwnSelectedChar());
    }
}
