using UnityEngine;

// Represents the client resolution of a platform.
public enum GADInAppResolution {
  // Indicates successful resolution.
  RESOLUTION_SUCCESS,

  // Indicates failure.
  RESOLUTION_FAILURE,  // No recovery logic.

  // Given product identifier was invalid.
  RESOLUTION_INVALID_PRODUCT,  // Valid product identifier must be provided.

  // Indicates cancellation.
  RESOLUTION_CANCELLED,  // Only prompted to user.
}
