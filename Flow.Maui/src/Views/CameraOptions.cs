/*
 * Which camera to use, rear or front; Rear is the default value (0).
 */
namespace Flow.Maui.Views;

public enum CameraOptions {
    Rear,
    Front
}
