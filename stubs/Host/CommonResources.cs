// Stand-in for the tool-crib host program: its message texts.
namespace CommonResources
{
    /// <summary>
    /// The host's messages shown to the user, as plain text.
    /// </summary>
    public static class ATRMessage
    {
        public const string Unable_to_vend_from_ToolCube = "Unable to vend from ToolCube";
        public const string Unable_to_vend_from_ToolCube_Either_a_drawer_is_open_andor_there_is_a_hardware_issue = "Unable to vend from ToolCube. Either a drawer is open and/or there is a hardware issue.";
        public const string Enter_group_drawer_index = "Enter group drawer index";
        public const string Error_vending_from_bin = "Error vending from bin";
        public const string Error_vending_from_bin_1 = "Error vending from bin";
        public const string Error_vending_from_bin_Press_REDO_to_try_again = "Error vending from bin. Press REDO to try again.";
        public const string Communication_error_Unable_to_communicate_with_ToolCube = "Communication error. Unable to communicate with ToolCube.";
        public const string Speed_Fault_The_drawer_was_opened_too_quickly = "Speed Fault. The drawer was opened too quickly.";
        public const string Possible_Jam_encountered_in_ToolCube_vending_process = "Possible Jam encountered in ToolCube vending process.";
        public const string Unspecified_error_in_vending_process_Please_check_communication_ports_cables_and_drawer_hardware = "Unspecified error in vending process. Please check communication ports, cables and drawer hardware.";
        public const string The_drawer_is_not_completely_closed_Please_push_it_in_completely = "The drawer is not completely closed. Please push it in completely.";
    }
}
