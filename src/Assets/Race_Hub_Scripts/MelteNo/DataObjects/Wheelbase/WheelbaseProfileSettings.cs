namespace Assets.Race_Hub_Scripts.MelteNo.DataObjects.Wheelbase
{
    /// <summary>
    /// Addresses of the settings a wheelbase profile holds.
    /// </summary>
    public enum WheelbaseProfileSettings
    {
        /// Overall force, in percent of the motor's rated current.
        addr_main_gain = 0,
        /// Rotation range in degrees.
        addr_max_angle = 1,
        /// Torque slew rate limit in Nm/s.
        addr_slew_rate_limit = 2,
        addr_damping = 3,
        addr_friction = 4,
        addr_inertia = 5
    }
}
