/*
 * Holds an inspector-set feedback type integer and exposes it read-only to code.
 */
using UnityEngine;

public class FeedbackTypeData : MonoBehaviour
{
    [SerializeField]
    private int feedbackType;

    public int FeedbackType
    {
        get { return feedbackType; }
    }
}
