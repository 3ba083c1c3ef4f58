// Placeholder for the CydetoFlightEffects shader, which the game loads by name; no renderer runs here.
