/*
 * Declares six sub-action values, from Add through Cancel, in one enum.
 */
using UnityEngine;

public enum eSubActions { Add, Rem, Max, Min, OK, Cancel };
