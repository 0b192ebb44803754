/*
 * Asset holding a ghost-player payload as bytes, along with its score.
 */
using UnityEngine;

public class PayloadStorage : ScriptableObject {

	public byte[] dict;
    public int score;

    internal void StorePayload(GhostPlayerFeature.ByteArrayDictionary dict, int score)
    {
        this.dict = dict.ToArray();
        this.score = score;
    }
}
