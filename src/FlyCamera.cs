using UnityEngine;

/// <summary>
/// Free-flying camera: mouse look plus WASD, Q/E and Shift for a faster sprint.
/// </summary>
public class FlyCamera : MonoBehaviour
{
    [Header("Настройки скорости")]
    public float moveSpeed = 10f;    // Скорость полета вперед/назад/вбок
    public float sprintSpeed = 30f;  // Скорость при зажатом Shift

    [Header("Настройки мыши")]
    public float lookSensitivity = 2f; // Чувствительность мыши

    private float rotationX = 0f;
    private float rotationY = 0f;

    /// <summary>
    /// The cursor stays locked for as long as this runs; nothing here releases it.
    /// </summary>
    void Start()
    {
        // Прячем курсор и закрепляем его в центре экрана
        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;
    }

    void Update()
    {
        // 1. Вращение камеры мышью
        rotationY += Input.GetAxis("Mouse X") * lookSensitivity;
        rotationX -= Input.GetAxis("Mouse Y") * lookSensitivity;
        // Clamping pitch to ±90° stops the view from flipping over the top.
        rotationX = Mathf.Clamp(rotationX, -90f, 90f); // Ограничиваем взгляд вверх-вниз

        // Yaw accumulates without limit; Euler angles accept values outside 0–360.
        transform.localRotation = Quaternion.Euler(rotationX, rotationY, 0f);

        // 2. Движение вперед/назад (W/S) и влево/вправо (A/D)
        float currentSpeed = Input.GetKey(KeyCode.LeftShift) ? sprintSpeed : moveSpeed;

        float moveX = Input.GetAxis("Horizontal"); // Стрелки или A/D
        float moveZ = Input.GetAxis("Vertical");   // Стрелки или W/S

        // 3. Движение вверх/вниз (Q/E)
        float moveY = 0f;
        if (Input.GetKey(KeyCode.E)) moveY = 1f;  // Летим вверх
        // Checked after E, so holding both keys moves down.
        if (Input.GetKey(KeyCode.Q)) moveY = -1f; // Летим вниз

        // Рассчитываем вектор направления относительно текущего поворота камеры
        Vector3 moveDirection = transform.right * moveX + transform.up * moveY + transform.forward * moveZ;

        // Двигаем камеру
        transform.position += moveDirection * currentSpeed * Time.deltaTime;
    }
}
